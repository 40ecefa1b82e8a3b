// Stand-in for the web API of Sage Business Cloud Accounting (formerly Pastel My Business Online), to which the accounting exports post:
// POST <base>/<Service>/Save stores the JSON document (a new one gets the next ID; one with an ID replaces that one) and answers it
// with its ID, or answers 400 with the error text; GET <base>/<Service>/Get lists the stored documents.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SageAccountingStandIn
{
    public class SageAccountingServer : IDisposable
    {
        private readonly HttpListener mListener = new HttpListener();
        private readonly Dictionary<string, List<JObject>> mDocuments = new Dictionary<string, List<JObject>>();
        private int mLastID;

        public TextWriter Log { get; set; }

        public string BaseAddress { get; private set; }

        public SageAccountingServer(string pBaseAddress)
        {
            BaseAddress = pBaseAddress.TrimEnd('/') + "/";
            mListener.Prefixes.Add(BaseAddress);
            mListener.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        public List<JObject> Documents(string pService)
        {
            lock (mDocuments)
            {
                return mDocuments.ContainsKey(pService) ? mDocuments[pService].ToList() : new List<JObject>();
            }
        }

        private void serve()
        {
            while (mListener.IsListening)
            {
                HttpListenerContext lContext;
                try
                {
                    lContext = mListener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                int lStatus = 200;
                string lAnswer;
                string[] lPath = lContext.Request.Url.AbsolutePath.Substring(new Uri(BaseAddress).AbsolutePath.Length).Split('/');
                lock (mDocuments)
                {
                    if (lPath.Length == 2 && lPath[1] == "Get")
                    {
                        lAnswer = new JArray(Documents(lPath[0])).ToString();
                    }
                    else if (lPath.Length == 2 && lPath[1] == "Save" && lContext.Request.HttpMethod == "POST")
                    {
                        lAnswer = save(lPath[0], new StreamReader(lContext.Request.InputStream).ReadToEnd(), ref lStatus);
                    }
                    else
                    {
                        lStatus = 404;
                        lAnswer = "No such method: " + string.Join("/", lPath);
                    }
                }
                byte[] lBody = Encoding.UTF8.GetBytes(lAnswer);
                lContext.Response.StatusCode = lStatus;
                lContext.Response.ContentType = lStatus == 200 ? "application/json" : "text/plain";
                lContext.Response.OutputStream.Write(lBody, 0, lBody.Length);
                lContext.Response.Close();
            }
        }

        private string save(string pService, string pBody, ref int pStatus)
        {
            JObject lDoc;
            try
            {
                lDoc = JObject.Parse(pBody);
            }
            catch (JsonException ex)
            {
                pStatus = 400;
                return "The request is invalid: " + ex.Message;
            }
            if (!mDocuments.ContainsKey(pService))
            {
                mDocuments[pService] = new List<JObject>();
            }
            List<JObject> lDocs = mDocuments[pService];
            int lID = lDoc["ID"] == null || lDoc["ID"].Type == JTokenType.Null ? 0 : (int)lDoc["ID"];
            if (lID > 0)
            {
                int lIndex = lDocs.FindIndex(D => (int)D["ID"] == lID);
                if (lIndex < 0)
                {
                    pStatus = 400;
                    return pService + " " + lID + " does not exist";
                }
                lDocs[lIndex] = lDoc;
            }
            else
            {
                lDoc["ID"] = ++mLastID;
                lDocs.Add(lDoc);
            }
            if (Log != null)
            {
                Log.WriteLine(pService + "/Save " + lDoc["ID"] + ": " + lDoc.ToString(Formatting.None));
            }
            return lDoc.ToString(Formatting.None);
        }

        public void Dispose()
        {
            mListener.Close();
        }
    }
}
