using System;
using System.Collections.Generic;
using MainData.Enums;
using Redemption;

namespace LORVETRO.Messaging.Redemption
{
    public static class OutlookMailCreator
    {
        /// <summary>
        /// Puts the message into the Inbox as an HTML mail from its sender, its images attached and
        /// shown inline. Returns false, with the error logged, when the mail could not be saved.
        /// </summary>
        public static bool AddEmail(Email email, IRDOSession session)
        {
            RDOFolder inbox = null;
            RDOMail mail = null;
            try
            {
                inbox = session.GetDefaultFolder(RdoDefaultFolder.Inbox);
                mail = inbox.Items.Add();
                mail.Subject = email.Subject;
                mail.To = Email.To;
                mail.SenderEntryID = email.SenderEntryID;
                mail.SenderName = email.SenderName;
                mail.SenderEmailAddress = email.SenderEmailAddress;
                mail.SenderEmailType = email.SenderEmailType;
                mail.SentOnBehalfOfName = email.SentOnBehalfOfName;
                mail.SentOnBehalfOfEmailAddress = email.SentOnBehalfOfEmailAddress;

                string html = email.HtmlBody;
                foreach (KeyValuePair<string, string> resource in email.Resources)
                {
                    RDOAttachment attachment = mail.Attachments.Add(resource.Value);
                    attachment.ContentID = Guid.NewGuid().ToString("N");
                    html = html.Replace(resource.Key, "cid:" + attachment.ContentID);
                    ComAutoreleasePool.ReleaseComObject(attachment);
                }
                mail.HTMLBody = html;
                mail.Save();
                return true;
            }
            catch (Exception e)
            {
                CommonHelper.Logger.Log($"Failed to create mail [{email.Id}]\n{e}", LogErrorTypes.Error);
                return false;
            }
            finally
            {
                ComAutoreleasePool.ReleaseComObject(mail);
                ComAutoreleasePool.ReleaseComObject(inbox);
            }
        }
    }
}
