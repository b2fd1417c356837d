/*
 * Reports the native module handle of the code module holding this class.
 */
using System;
using System.Runtime.InteropServices;
namespace vCardWizardEnterprise 
{
	public class Lib
	{
		public IntPtr HMODULE
		{
			get
			{
				// The runtime type is used, so a subclass reports its own module.
				return(Marshal.GetHINSTANCE(this.GetType().Module));
			}
		}
		public Lib()
		{
		}
		
	}
}
