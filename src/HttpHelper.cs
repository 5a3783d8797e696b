/*
 * Sends HTTP GET and POST requests and returns each response body as a string. The POST methods
 * encode the body as UTF-8 and set ContentLength before writing it. PostRequestWithCertificate
 * also loads a client certificate from a .p12 file, attaches it to the request, and installs
 * CheckValidationResult as the process-wide server certificate callback, so later Get and Post
 * calls use that callback too. Only PostRequestWithCertificate turns some failures into returned
 * text; the others let exceptions reach the caller.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace TalneTix.Android
{
    public static class HttpHelper
    {
        /// <summary>
        /// post请求
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string Post(string uri, string data)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = "POST";
            // ContentLength must count UTF-8 bytes, not characters: "数据" is 2 characters but 6
            // bytes, so a length of 2 would cut the body short.
            byte[] bs = Encoding.UTF8.GetBytes(data);
            request.ContentLength = bs.Length;
            using (Stream reqStream = request.GetRequestStream())
            {
                reqStream.Write(bs, 0, bs.Length);
                reqStream.Close();
            }
            string res = "";
            // GetResponse throws WebException on network failure or on an error status, and
            // nothing here catches it, so the caller gets the exception.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                {
                    res = sr.ReadToEnd();
                }
                if (response != null)
                {
                    response.Close();
                }
            }
            return res;
        }

        /// <summary>
        /// post支付宝接口调用
        /// </summary>
        /// <param name="requestUrl">请求url</param>
        /// <param name="jsondata">数据</param>
        /// <param name="Method">post</param>
        /// <param name="certificatePath">证书路径(传入的这个是.p12证书文件)</param>
        /// <param name="certPassword">证书密码</param>
        /// <returns></returns>
        public static string PostRequestWithCertificate(string requestUrl, string jsondata, string Method, string certificatePath, string certPassword)
        {
            // Holds either the response body or an exception message, so callers cannot tell
            // success from failure by type alone.
            string respValue = "";

            // A lone "{0}" placeholder yields the path text unchanged.
            var compositePath = string.Format("{0}", certificatePath);
            //这一句必须这么做,不然Post请求的时候会返回 WebException:ssl/tls安全通道
            System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
            // The .p12 file holds the private key, which is loaded into the machine key store,
            // persisted and marked exportable.
            X509Certificate cer = new X509Certificate2(compositePath, certPassword, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);
            byte[] byteArray = Encoding.UTF8.GetBytes(jsondata);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestUrl);
            // The certificate is offered to the server when it asks the client to prove its
            // identity during the TLS handshake.
            request.ClientCertificates.Add(cer);
            //Content-Type 用 x-www-form-urlencoded
            request.ContentType = "application/x-www-form-urlencoded";
            // The Referer is the request URL itself.
            request.Referer = requestUrl;

            // The body is always written, so Method must allow a body: with "GET",
            // GetRequestStream throws ProtocolViolationException, which the catch below turns into
            // a returned message.
            request.Method = Method;
            request.ContentLength = byteArray.Length;
            HttpWebResponse response;
            try
            {
                using (Stream dataStream = request.GetRequestStream())
                {
                    // Write the data to the request stream.
                    dataStream.Write(byteArray, 0, byteArray.Length);
                    // Close the Stream object.
                    dataStream.Close();
                }
            }
            catch(Exception e)
            {
                // Failures while connecting or writing the body come back as the exception message
                // instead of being thrown.
                respValue = e.Message;
                // Only this exact message text is replaced with the no-network string; any other
                // wording passes through unchanged.
                if (respValue == "Error: ConnectFailure (Network is unreachable)")
                {
                    respValue = "没有网络";
                }
                return respValue;
            }
            // This call sits outside both try blocks, so a failure here, such as an HTTP error
            // status, is thrown to the caller instead of returned as text.
            response = (HttpWebResponse)request.GetResponse();
            try
            {
                using (Stream stream = response.GetResponseStream())
                {
                    respValue = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
                    stream.Close();
                }
            }
            catch (Exception e)
            {
                respValue = e.Message;
                return respValue;
            }
            if (request != null)
            {
                request.Abort();
            }
            if (response != null)
            {
                response.Close();
            }
            return respValue;

        }

        /// <summary>
        /// Accepts the server certificate only when there are no SSL policy errors; a name mismatch
        /// or a broken chain fails the connection.
        /// </summary>
        private static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            if (errors == System.Net.Security.SslPolicyErrors.None)
                return true;
            return false;
        }

        /// <summary>
        /// get请求
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public static string Get(string uri)
        {
            HttpWebRequest hwRequest = (HttpWebRequest)HttpWebRequest.Create(uri);
            string res = "";
            using (HttpWebResponse hwResponse = (HttpWebResponse)hwRequest.GetResponse())
            {
                using (StreamReader srReader = new StreamReader(hwResponse.GetResponseStream()))
                {
                    res = srReader.ReadToEnd();
                }
                if (hwResponse != null)
                {
                    hwResponse.Close();
                }
            }
            return res;
        }

        /// <summary>
        /// get请求
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="timeSec">超时时间 秒</param>
        /// <returns></returns>
        public static string Get(string uri,int timeSec)
        {
            HttpWebRequest hwRequest = (HttpWebRequest)HttpWebRequest.Create(uri);
            // Timeout is in milliseconds: timeSec = 5 gives 5000 ms.
            hwRequest.Timeout = 1000 * timeSec;
            string res = "";
            using (HttpWebResponse hwResponse = (HttpWebResponse)hwRequest.GetResponse())
            {
                using (StreamReader srReader = new StreamReader(hwResponse.GetResponseStream()))
                {
                    res = srReader.ReadToEnd();
                }
                if (hwResponse != null)
                {
                    hwResponse.Close();
                }
            }
            return res;
        }
    }
}
