/*
 * Reads a MAC address asynchronously through COM automation, which works only in an out-of-browser
 * Silverlight app with elevated permissions. BeginGetMACAddress creates the automation objects,
 * subscribes to the completion event of the "MAC" object and starts the query. The handler stores
 * the result in MACAddress before raising OnGetMACAddressCompleted.
 */
using System;
using System.Runtime.InteropServices.Automation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ZendeTia
{
    public class MACAddressManager
    {
        private dynamic objFSO;
        private dynamic obj;
        public event EventHandler OnGetMACAddressCompleted;
        public String MACAddress { get; private set; }
        private void objFSO_OnGetMACAddressCompleted(Object sender, EventArgs e)
        {
            dynamic source = sender;
            MACAddress = (string)source.GetMACAddress;

            if (OnGetMACAddressCompleted != null)
                OnGetMACAddressCompleted(this, EventArgs.Empty);
        }
        public void BeginGetMACAddress()
        {
            // If any condition fails, nothing starts, so OnGetMACAddressCompleted never fires and
            // MACAddress stays null.
            if (Application.Current.IsRunningOutOfBrowser && Application.Current.HasElevatedPermissions && AutomationFactory.IsAvailable)
            {
                dynamic fso = AutomationFactory.CreateObject("Scripting.FileSystemObject");
                objFSO = fso.getModule("Module");
                objFSO.Settings.MaximumExpectedRunTime = 3;
                obj = AutomationFactory.CreateObject("MAC");
                dynamic target = obj;
                EventHandler handler = new EventHandler(objFSO_OnGetMACAddressCompleted);
                // The handler is attached before the query starts so that a completion raised
                // during the call still reaches it.
                target.OnGetMACAddressCompleted += handler;
                objFSO.BeginGetMACAddress(obj, "Query");
            }
        }
    }
}
