/*
 * Runs license activation and later checks the stored license on this machine. A device value is
 * built by adding up the DeviceId of every GPU that Analytics reports. OKButton_Click passes that
 * value and the typed key to AuthorizeLicense, which posts a framed request. The reply then goes
 * through AsyncRequestGetRequestStreamCallback, ReadCallback and, on the UI dispatcher,
 * SetResponse, which parses XML and stores six settings when their SHA-1 hash matches.
 * isValidLicense later rebuilds the device value and CheckHash tests it against those stored
 * settings, and the shared state field carries each request's data between these steps.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.IO.IsolatedStorage;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Browser;
using System.Security.Cryptography;
using System.Linq;
using System.Windows.Threading;

namespace ZendeTia
{
    public partial class LicenseCode : ChildWindow
    {
        /// <summary>
        /// Source of the random transaction number mixed into each activation payload.
        /// </summary>
        private Random rand = new Random();
        /// <summary>
        /// Replaced on every AuthorizeLicense call; SetResponse and ShowFailure read this field,
        /// not the callback's parameter, so they see the latest request.
        /// </summary>
        private RequestState state = null;
        /// <summary>
        /// Set by ReadCallback only when the reply did not take the decoded success path.
        /// </summary>
        public bool ContainsError;
        public bool IsSuccess;
        /// <summary>
        /// Set as soon as the OK button starts an activation, before any server reply.
        /// </summary>
        public bool IsStarted;
        private CardSet mycardset;

        public LicenseCode()
        {
            this.InitializeComponent();
        }

        internal CardSet CurrentCardSet
        {
            get { return mycardset; }
            set { mycardset = value; }
        }

        /// <summary>
        /// Returns true when the stored settings pass CheckHash for this machine's device value.
        /// Both OS branches produce the same string: GPUs with ids 100 and 200 give "300", and an
        /// empty GPU collection gives "0".
        /// </summary>
        public bool isValidLicense()
        {
            Analytics analytics = new Analytics();
            string deviceId = string.Empty;
            int deviceHashCode = 0;
            foreach (GpuInformation gpu in analytics.GpuCollection)
            {
                deviceHashCode = deviceHashCode + gpu.DeviceId;
            }

            string os = Environment.OSVersion.Platform.ToString();
            if (os.ToUpper().StartsWith("MACINTOSH"))
            {
                deviceId = deviceHashCode.ToString();
            }
            else
            {
                deviceId = deviceHashCode.ToString();
            }
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            bool flag = CheckHash(settings, deviceId.ToString());
            return flag;
        }

        /// <summary>
        /// Builds the device value the same way isValidLicense does, since CheckHash compares the
        /// stored date against that value.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            string licenseKey = txtSerialNumber.Text.Trim();
            IsStarted = true;
            Analytics analytics = new Analytics();
            int deviceHashCode = 0;
            foreach (GpuInformation gpu in analytics.GpuCollection)
            {
                deviceHashCode = deviceHashCode + gpu.DeviceId;
            }
            AuthorizeLicense(licenseKey, deviceHashCode.ToString());
        }

        /// <summary>
        /// Polls state.IsSuccess up to 50 times with 100 ms sleeps, so it waits about five seconds
        /// at most and returns early on success; state must already be set.
        /// </summary>
        private void WaitForVerification()
        {
            int l1 = 50;
            for (int i = 0; i != l1; i++)
            {
                if (this.state.IsSuccess)
                    return;
                else
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Formats five values into a query-style string, encodes it as UTF-16, hashes it with
        /// SHA-1 and returns Base64, always 28 characters for the 20-byte hash. Placeholders fill
        /// by position, so callers that compare hashes must pass arguments in the same order.
        /// </summary>
        private string Encrypt(string id, string deviceID, string licenseKey, string OSVersion, string LastUsedDate)
        {
            string message = string.Format("SerialNumber={0}&LicenseID={1}&DeviceID={2}&OSVersion={3}&LastUsedDate={4}", deviceID, id, licenseKey, OSVersion, LastUsedDate);
            byte[] messageBytes;
            UnicodeEncoding encoding = new UnicodeEncoding();
            messageBytes = encoding.GetBytes(message);
            SHA1Managed sha1 = new SHA1Managed();
            byte[] hash;

            hash = sha1.ComputeHash(messageBytes);
            var hashedString = Convert.ToBase64String(hash);
            return hashedString;
        }

        //Check  hash
        public bool CheckHash(IsolatedStorageSettings userSettings, string deviceId)
        {
            // Starts at true and turns false for every missing key. The hash is only recomputed
            // when all six keys exist; `as string` yields null for a stored value that is not a
            // string.
            bool success = true;
            string licenseID = "";
            string SerialNumber = "";
            string time = "";
            string OSVersion = "";
            string date = "";
            string serialNumber = "";
            if (userSettings.Contains("LicenseId"))
            {
                licenseID = (userSettings["LicenseId"] as string);
            }
            else
            {
                success = false;
            }
            if (userSettings.Contains("deviceId"))
            {
                SerialNumber = (userSettings["deviceId"] as string);
            }
            else
            {
                success = false;
            }
            if (userSettings.Contains("LastTransaction_time"))
            {
                time = (userSettings["LastTransaction_time"] as string);
            }
            else
            {
                success = false;
            }
            if (userSettings.Contains("OSVersion"))
            {
                OSVersion = (userSettings["OSVersion"] as string);
            }
            else
            {
                success = false;
            }
            if (userSettings.Contains("LastTransaction_date"))
            {
                date = (userSettings["LastTransaction_date"] as string);
            }
            else
            {
                success = false;
            }
            // The stored LastTransaction_date must equal the current device value unless the
            // caller passes "DEVICE_OVERRIDE".
            if (date != deviceId)
            {
                if (deviceId != "DEVICE_OVERRIDE")
                {
                    success = false;
                }
            }
            if (userSettings.Contains("SerialNumber"))
            {
                serialNumber = (userSettings["SerialNumber"] as string);
            }
            else
            {
                success = false;
            }
            // Compares the stored SerialNumber with the hash of the other five stored values.
            if (success)
            {
                string temp = Encrypt(licenseID, SerialNumber, time, OSVersion, date);
                if (serialNumber == temp)
                {
                    success = true;
                }
                else
                {
                    success = false;
                }
                // The override forces success only inside this block, so it still needs all six
                // keys to be present.
                if (deviceId == "DEVICE_OVERRIDE")
                {
                    success = true;
                }
            }

            return success;
        }

        /// <summary>
        /// Builds the marked-up payload from the key, a transaction number in 0..9999999 and the
        /// device value, then starts the asynchronous POST. The three writes in the stream callback
        /// depend on data1 and data2 stored in state.
        /// </summary>
        public void AuthorizeLicense(string licenseId, string deviceId)
        {
            int transactionId;
            string stringToPass;
            byte[] postBytes;

            state = new RequestState();
            StringBuilder toPass = new StringBuilder(1000);
            transactionId = rand.Next(10000000);
            toPass.Append("<P><V9.");
            toPass.Append(licenseId);
            toPass.Append("X");
            toPass.Append(transactionId.ToString());
            toPass.Append("_");
            toPass.Append(".");
            toPass.Append(deviceId);
            toPass.Append("OSVersion=");
            toPass.Append("#");
            UnicodeEncoding encoding = new UnicodeEncoding();
            stringToPass = toPass.ToString();
            // UTF-16 gives two bytes per character; the byte count here is what gets sent as the
            // length prefix.
            postBytes = encoding.GetBytes(stringToPass);
            HttpWebRequest request;
            request = (HttpWebRequest)WebRequest.Create("http://activation.example/license.aspx");
            request.Method = "POST";
            byte[] termBytes = new byte[] { 60, 86, 57, 46, 57, 62 }; // "<V9.9>" in ASCII
            // The six marker bytes, a four-byte length prefix and the payload. For example, a
            // 40-character payload is 80 bytes, giving 6+4+80 = 90.
            request.ContentLength = termBytes.Length + postBytes.Length + 4;
            request.ContentType = "application/x-www-form-urlencoded";
            state.data1 = termBytes;
            state.data2 = postBytes;
            state.Request = request;
            request.BeginGetRequestStream(new AsyncCallback(AsyncRequestGetRequestStreamCallback), state);
            // Closes the dialog right away; the callbacks keep running after it is gone and finish
            // through the dispatcher.
            DialogResult = true;

        }

        /// <summary>
        /// Writes the body in the order counted in ContentLength, marker, then length, then
        /// payload, and starts the response read.
        /// </summary>
        private void AsyncRequestGetRequestStreamCallback(IAsyncResult asyncResult)
        {
            RequestState state = (RequestState)asyncResult.AsyncState;
            state.progress = "Preparing license request...";
            HttpWebRequest request;
            request = state.Request;
            state.progress = "Connecting to license server...";
            try
            {
                state.RequestStream = state.Request.EndGetRequestStream(asyncResult);
            }
            catch (Exception ex)
            {
                // Keeps the exception text as progress; execution then goes on to the writes
                // below.
                state.progress = ex.Message;
            }

            state.progress = "Verifying license key...";
            state.RequestStream.Write(state.data1, 0, state.data1.Length);

            // Payload length as four bytes in machine byte order, read back by the server as a
            // prefix.
            byte[] intBytes = BitConverter.GetBytes(state.data2.Length);
            state.RequestStream.Write(intBytes, 0, 4);
            state.RequestStream.Write(state.data2, 0, state.data2.Length);
            state.RequestStream.Close();

            state.progress = "Processing, please wait...";
            request.BeginGetResponse(new AsyncCallback(ReadCallback), state);
        }

        /// <summary>
        /// Reads a three-byte header; only one exact byte sequence leads to the encoded-payload
        /// branch, and anything else falls through to the plain-text branch.
        /// </summary>
        private void ReadCallback(IAsyncResult asyncResult)
        {
            RequestState state = (RequestState)asyncResult.AsyncState;
            state.progress = "Reading Response...";
            HttpWebRequest request = state.Request;
            state.Response = (HttpWebResponse)request.EndGetResponse(asyncResult);
            state.progress = "Processing, please wait...";
            Stream responseStream = state.Response.GetResponseStream();
            byte[] buffer = new byte[3];
            responseStream.Read(buffer, 0, 3);
            if (buffer[0] == 48)
            {
                if (buffer[1] == 48)
                {
                    if (buffer[2] == 32)
                    {
                        // A single Read of up to 1 MiB. The first four bytes received are taken as
                        // the text length in bytes.
                        byte[] data = new byte[1048576];
                        responseStream.Read(data, 0, 1048576);
                        int length = BitConverter.ToInt32(data, 0);
                        byte[] encrypted = new byte[data.Length];
                        // Each byte is nibble-swapped, bit-inverted and written to the mirrored
                        // position. For example, 0x12 becomes 0x21, then 0xDE, and a byte at index
                        // 0 lands at the last index.
                        for (int i = 0; i < data.Length; i++)
                        {
                            byte high;
                            byte low;
                            high = (byte)(data[i] & 0xf0);
                            low = (byte)(data[i] & 0x0f);
                            high >>= 4;
                            low <<= 4;
                            high &= 0x0f;
                            low &= 0xf0;
                            high |= low;
                            encrypted[data.Length - 1 - i] = (byte)~high;

                        }
                        // Reversal moves the four length bytes to the last four positions, so the
                        // text is the `length` bytes just before them.
                        state.ResponseString = Encoding.Unicode.GetString(encrypted, data.Length - length - 4, length);
                        state.IsSuccess = true;
                        state.Response.Close();
                        state.progress = "Verification Complete...";

                        // SetResponse touches UI and settings, so it runs on the dispatcher thread
                        // rather than this callback thread.
                        this.Dispatcher.BeginInvoke(SetResponse);
                        return;
                    }
                }

            }
            // Any other reply is read as UTF-8, and a case-insensitive "ERROR" sets the failure
            // message. Read exceptions are swallowed, and state.IsSuccess stays false on this
            // path.
            try
            {
                StreamReader reader = new StreamReader(responseStream, Encoding.UTF8);
                state.ResponseString = reader.ReadToEnd();
                if (state.ResponseString.ToUpper().Contains("ERROR"))
                {
                    state.FailureString = "Registration is not valid";
                }
            }
            catch
            {
            }
            ContainsError = true;
            state.Response.Close();
            state.progress = "Verification Complete...";
            this.Dispatcher.BeginInvoke(SetResponse);
        }

        /// <summary>
        /// Runs on the UI thread. On failure it queues ShowFailure and still sets IsSuccess, so
        /// IsSuccess here marks that handling finished.
        /// </summary>
        private void SetResponse()
        {
            string data;
            if (!state.IsSuccess)
            {
                this.Dispatcher.BeginInvoke(ShowFailure);
                IsSuccess = true;
                DialogResult = true;
                return;
            }
            data = state.ResponseString;
            // Turns character 31 into a space before the text goes to the XML reader.
            data = data.Replace((char)31,(char)32);
            StringReader stringReader = new StringReader(data);
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreWhitespace = true;
            XmlReader reader = XmlReader.Create(stringReader, settings);
            string licenseID = ""; 
            string OSVersion = ""; 
            string SerialNumber = "";
            string time = "";
            string date = "";
            string serialNumber = "";

            // The V9 element supplies license, OS, serial and time as attributes; the iOS and SN
            // elements supply the date and the expected hash as element content.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.LocalName == "V9")
                    {
                        licenseID = reader.GetAttribute("L");
                        OSVersion = reader.GetAttribute("O");
                        SerialNumber = reader.GetAttribute("S");
                        time = reader.GetAttribute("LT");
                    }
                    else if (reader.LocalName == "iOS")
                    {
                        date = reader.ReadElementContentAsString();
                    }
                    else if (reader.LocalName == "SN")
                    {
                        serialNumber = reader.ReadElementContentAsString();
                    }
                }
            }

            // Same argument order as CheckHash uses, so a stored set that passes here also passes
            // there when the device value matches.
            string temp = Encrypt(licenseID, SerialNumber, time, OSVersion, date);
            IsolatedStorageSettings userSettings = IsolatedStorageSettings.ApplicationSettings;
            // Settings are only written when the server's hash matches. Each key is removed first
            // because Add on an existing key throws.
            if (serialNumber == temp)
            {
                if (userSettings.Contains("LicenseId"))
                {
                    userSettings.Remove("LicenseId");
                }
                userSettings.Add("LicenseId", licenseID);
                if (userSettings.Contains("deviceId"))
                {
                    userSettings.Remove("deviceId");
                }
                userSettings.Add("deviceId", SerialNumber);
                if (userSettings.Contains("OSVersion"))
                {
                    userSettings.Remove("OSVersion");
                }
                userSettings.Add("OSVersion", OSVersion);
                if (userSettings.Contains("LastTransaction_time"))
                {
                    userSettings.Remove("LastTransaction_time");
                }
                userSettings.Add("LastTransaction_time", time);
                if (userSettings.Contains("LastTransaction_date"))
                {
                    userSettings.Remove("LastTransaction_date");
                }
                userSettings.Add("LastTransaction_date", date);
                if (userSettings.Contains("SerialNumber"))
                {
                    userSettings.Remove("SerialNumber");
                }
                userSettings.Add("SerialNumber", serialNumber);
            }
            // Reached on both a match and a mismatch, so callers cannot tell from IsSuccess alone
            // that the license was stored.
            IsSuccess = true;
            DialogResult = true;
        }

        /// <summary>
        /// Shows the server's failure message when there is one, otherwise a generic one, then
        /// closes the main window.
        /// </summary>
        private void ShowFailure()
        {
            if (!string.IsNullOrEmpty(state.FailureString))
            {
                MessageBox.Show(state.FailureString);
            }
            else
            {
                MessageBox.Show("Failed to authorize due to DeviceID change. Please check your connection and try again.");
            }
            App.Current.MainWindow.Close();
        }

// Executed when the user clicks the Cancel button.
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling activation shuts the whole application down, not just the dialog.
            DialogResult = false;
            App.Instance.Shutdown();
        }

        private void txtSerialNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            // OK is enabled once the key is longer than 35 characters; shortening the text
            // afterwards does not disable it again.
            if (txtSerialNumber.Text.Length > 35)
            {
                OKButton.IsEnabled = true;
            }
        }
    }
}
