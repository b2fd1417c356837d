// Prints the module handles that the Pro Plus and Enterprise libraries report.
using System;

static class Program
{
    static void Main()
    {
        Console.WriteLine("vCardWizardProPlus HMODULE: 0x" + new vCardWizardProPlus.Lib().HMODULE.ToString("X"));
        Console.WriteLine("vCardWizardEnterprise HMODULE: 0x" + new vCardWizardEnterprise.Lib().HMODULE.ToString("X"));
    }
}
