// Stand-in for the app's service reference to its ad and licence server (SMSmachine.ads): the ad
// answers from adService.xml; the licence server (cilsahAsync, cilgerAsync) always refuses. Completions come
// through the phone's UI queue, after the call has returned. The names are the ones the app calls.
using System;
using System.ComponentModel;
using System.Windows;
using System.Xml.Linq;

namespace SMSmachine.ads
{
    public class InnerChannel
    {
        public TimeSpan OperationTimeout { get; set; }
    }

    public class adategCompletedEventArgs : AsyncCompletedEventArgs
    {
        public adategCompletedEventArgs(byte[] result) : base(null, false, null) { Result = result; }
        public byte[] Result { get; private set; }
        public string uri { get; set; }
        public bool PP { get; set; }
        public string sale { get; set; }
    }

    public class boolCompletedEventArgs : AsyncCompletedEventArgs
    {
        public boolCompletedEventArgs(bool result) : base(null, false, null) { Result = result; }
        public bool Result { get; private set; }
    }

    public class adServiceSoapClient
    {
        public InnerChannel InnerChannel { get; } = new InnerChannel();
        public event EventHandler<adategCompletedEventArgs> adategCompleted;
        public event EventHandler<boolCompletedEventArgs> cilsahCompleted;
        public event EventHandler<boolCompletedEventArgs> cilgerCompleted;
        public event EventHandler<AsyncCompletedEventArgs> subscribeCompleted;

        public void adategAsync(int width, int height, string version)
        {
            // A non-empty image attribute can give a non-empty image byte array, since the stream
            // is copied and kept as it is. There is no network call here.
            XElement ad = XElement.Load(typeof(adServiceSoapClient).Assembly.GetManifestResourceStream("adService.xml"));
            Host.post(() => adategCompleted?.Invoke(this, new adategCompletedEventArgs(Convert.FromBase64String((string)ad.Attribute("image")))
            {
                uri = (string)ad.Attribute("uri"),
                PP = (bool)ad.Attribute("PP"),
                sale = (string)ad.Attribute("sale")
            }));
        }

        public void cilsahAsync(string deviceId, int appId)
        {
            Host.post(() => cilsahCompleted?.Invoke(this, new boolCompletedEventArgs(false)));
        }

        public void cilgerAsync(string deviceId, int appId, string verify)
        {
            Host.post(() => cilgerCompleted?.Invoke(this, new boolCompletedEventArgs(false)));
        }

        public void subscribeAsync(string deviceId, int appId, string email)
        {
            Host.post(() => subscribeCompleted?.Invoke(this, new AsyncCompletedEventArgs(null, false, null)));
        }

        /// <summary>
        /// Closing does nothing in this stub, while a generated service client closes its channel
        /// asynchronously.
        /// </summary>
        public void CloseAsync() { }
    }
}
