using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Xunit;

namespace vCardWizard.Tests
{
    public partial class WizardEditorTests
    {
        string WriteVcf(string sName, params string[] arNames)
        {
            string sPath = Path.Combine(m_sDir, sName);
            File.WriteAllText(sPath, string.Concat(arNames.Select(s => "BEGIN:VCARD\r\nVERSION:3.0\r\nN:" + s + ";;;;\r\nFN:" + s + "\r\nTEL;TYPE=CELL:111\r\nEND:VCARD\r\n")));
            return sPath;
        }

        [Fact]
        public void EditorLoadsTwoFilesBrowsesAndTheGeneratedCardCarriesTheEdits()
        {
            // The editor's loader (CardEditorVM.Contacts) over two files, as the window's Load runs it.
            Type tContacts = typeof(CardEditorVM).GetNestedType("Contacts", BindingFlags.NonPublic);
            object contacts = Activator.CreateInstance(tContacts, true);
            Assert.True((bool)tContacts.GetMethod("Load").Invoke(contacts, new object[] { new[] { WriteVcf("a.vcf", "Ann"), WriteVcf("b.vcf", "Bob", "Cid") } }));
            Assert.Equal(3, (int)tContacts.GetProperty("Count").GetValue(contacts));
            Func<int, CardEditorVM.Contact> item = i => (CardEditorVM.Contact)tContacts.GetMethod("Item").Invoke(contacts, new object[] { i });

            // One row per property, pointed at each contact in turn as Next does.
            var props = Enumerable.Range(0, CardEditorVM.CProps.Instance.Count).Select(i => new CardEditorVM.CPropVM(null, CardEditorVM.CProps.Instance.Item(i))).ToList();
            Func<CardEditorVM.EProp, CardEditorVM.CPropVM> row = e => props.Single(p => p.Prop.Key == e);
            var names = new string[3];
            for (int i = 0; i < 3; i++)
            {
                props.ForEach(p => p.SetContact(item(i)));
                names[i] = row(CardEditorVM.EProp.LastName).ValueAsText;
            }
            Assert.Equal(new[] { "Ann", "Bob", "Cid" }, names);

            props.ForEach(p => p.SetContact(item(1)));
            row(CardEditorVM.EProp.MobilePhone).ValueAsText = "+1 555 0100";
            row(CardEditorVM.EProp.Body).ValueAsText = "Met at the fair";
            Assert.True(item(1).IsDirty);
            Assert.False(item(0).IsDirty);

            string sCard = Encoding.UTF8.GetString(item(1).GenerateCard(ECardVersion.v3, TextEncoding.UTF8));
            Assert.Contains("+1 555 0100", sCard);
            Assert.DoesNotContain(":111", sCard);
            Assert.Contains("NOTE:Met at the fair", sCard);
            Assert.Contains("FN:Bob", sCard);
        }
    }
}
