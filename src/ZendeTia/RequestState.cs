using System.IO;
using System.Net;

namespace ZendeTia
{
    /// <summary>
    /// The state of a licence request while it goes to the licence server and back.
    /// </summary>
    public class RequestState
    {
        public HttpWebRequest Request;
        public HttpWebResponse Response;
        public Stream RequestStream;
        public byte[] data1;
        public byte[] data2;
        public string progress;
        public string ResponseString;
        public string FailureString;
        public bool IsSuccess;
    }
}
