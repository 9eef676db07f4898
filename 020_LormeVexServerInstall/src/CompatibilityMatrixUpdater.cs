/*
 * Downloads a compatibility matrix XML document asynchronously and replaces a local file with it
 * when the text is a valid matrix and differs from the file. Begin starts the request and returns
 * a CompatibilityMatrixUpdaterResult at once. The response callback validates and writes the file,
 * and Complete then marks the result and invokes the caller's callback. A thread-pool wait aborts
 * the request if it runs past its timeout, and callers either react in the callback or block on
 * WaitUntilCompleted.
 */
using System;
using System.IO;
using System.Net;
using System.Xml.Linq;
using LormeVexServer.Install.UI;

namespace LormeVexServer.Install
{
    public class CompatibilityMatrixUpdaterResult
    {
        public bool IsSuccess { get; private set; }

        public bool IsCompleted { get; private set; }

        public bool CompatibilitiesUpdated { get; set; }

        /// <summary>
        /// Starts unsignalled and is set by Completed, so WaitUntilCompleted blocks until the
        /// download ends and returns at once on later calls.
        /// </summary>
        private System.Threading.ManualResetEvent _running =
            new System.Threading.ManualResetEvent(false);

        public void Completed(bool isSuccess)
        {
            // Both properties are assigned before the event is set, so a thread released from
            // WaitUntilCompleted reads the final values.
            IsSuccess = isSuccess;
            IsCompleted = true;
            _running.Set();
        }

        public void WaitUntilCompleted()
        {
            _running.WaitOne();
        }
    }

    public class CompatibilityMatrixUpdater
    {
        public CompatibilityMatrixUpdater(string fileToUpdate, Uri fileToDownload)
        {
            FileToUpdate = fileToUpdate;
            FileToDownload = fileToDownload;
        }

        private string FileToUpdate { get; set; }

        private Uri FileToDownload { get; set; }

        /// <summary>
        /// Returns before the download ends. onCompleted runs on a thread-pool callback thread, or
        /// on the calling thread when creating or starting the request throws. IsSuccess is true
        /// for any valid matrix, whether or not the file changed.
        /// </summary>
        public CompatibilityMatrixUpdaterResult Begin(Action<CompatibilityMatrixUpdaterResult> onCompleted)
        {
            Logger.Log(LogType.Information, "Downloading compatibility information...");
            CompatibilityMatrixUpdaterResult result = new CompatibilityMatrixUpdaterResult();

            try
            {
                WebRequest wr;
                wr = WebRequest.Create(FileToDownload);
                // 30000 ms is 30 seconds. The same value drives the abort wait registered below,
                // because an asynchronous request does not enforce Timeout by itself.
                wr.Timeout = 30000;

                if (wr is HttpWebRequest)
                {
                    (wr as HttpWebRequest).UserAgent =
                        string.Format("Mozilla/4.0 (Deployment Center {0})", GetType().Assembly.GetName().Version);
                }

                IAsyncResult asyncResult = wr.BeginGetResponse(
                    delegate(IAsyncResult ar)
                        {
                            try
                            {
                                using (WebResponse response = wr.EndGetResponse(ar))
                                {
                                    var httpResponse = response as HttpWebResponse;
                                    // Responses that are not HTTP carry no status and pass
                                    // through. For HTTP, any status other than 200 counts as
                                    // failure, and statuses that make EndGetResponse throw land in
                                    // the catch below.
                                    if (httpResponse != null && httpResponse.StatusCode != HttpStatusCode.OK)
                                    {
                                        Logger.Log(LogType.Information, "The compatibilities request returned an error code");
                                        Complete(onCompleted, result, false);
                                        return;
                                    }

                                    using (Stream stream = response.GetResponseStream())
                                    {
                                        using (StreamReader reader = new StreamReader(stream))
                                        {
                                            string newXml = reader.ReadToEnd();
                                            // The length check keeps an empty body away from
                                            // XDocument.Parse; IsValidMatrixXml then requires a
                                            // root element named matrix.
                                            bool success = newXml.Length > 0 && IsValidMatrixXml(newXml);
                                            if (success)
                                            {
                                                // A missing local file is compared as an empty
                                                // matrix element, so a download whose text is
                                                // exactly that string counts as unchanged and no
                                                // file is created.
                                                string oldXml = File.Exists(FileToUpdate)
                                                                    ? File.ReadAllText(FileToUpdate)
                                                                    : "<matrix/>";

                                                // This is an ordinal text comparison, so any
                                                // difference, even in whitespace or line endings,
                                                // rewrites the file. Identical text leaves the file
                                                // untouched but still reports success.
                                                bool changed = newXml != oldXml;
                                                if (changed)
                                                {
                                                    Logger.Log(LogType.Information, "Writing new compatibilities to: " + FileToUpdate);
                                                    File.WriteAllText(FileToUpdate, newXml);
                                                    result.CompatibilitiesUpdated = true;
                                                }
                                                else
                                                {
                                                    Logger.Log(LogType.Information, "Compatibilities are unchanged");
                                                }
                                                Complete(onCompleted, result, true);
                                            }
                                            else
                                            {
                                                Logger.Log(LogType.Information, "Non-valid compatibility file");
                                                Complete(onCompleted, result, false);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception x)
                            {
                                // Network errors, the exception raised after a timeout abort and
                                // file read or write errors all report failure through the same
                                // result.
                                Logger.Log(LogType.Information, "Failed downloading compatibility information", x);
                                Complete(onCompleted, result, false);
                            }
                        }, null);

                // The wait fires once, either when the request's handle is signalled or after
                // wr.Timeout milliseconds. Only the timed-out case aborts the request, which makes
                // EndGetResponse throw inside the callback above.
                System.Threading.ThreadPool.RegisterWaitForSingleObject(
                    asyncResult.AsyncWaitHandle,
                    delegate(object state, bool timedOut)
                        {
                            if (timedOut)
                            {
                                wr.Abort();
                            }
                        }, null, wr.Timeout, true);
            }
            catch (Exception e)
            {
                Logger.Log(LogType.Information, "Failed downloading compatibility information", e);
                Complete(onCompleted, result, false);
            }

            return result;
        }

        /// <summary>
        /// The result is marked before the callback is invoked, so the callback and any waiting
        /// thread see the same completed state.
        /// </summary>
        private static void Complete(Action<CompatibilityMatrixUpdaterResult> onCompleted, CompatibilityMatrixUpdaterResult result, bool success)
        {
            result.Completed(success);
            onCompleted.Invoke(result);
        }

        public bool IsValidMatrixXml(string xml)
        {
            try
            {
                var doc = XDocument.Parse(xml);
                // Only the local name is compared, so a matrix root in any XML namespace is
                // accepted; malformed XML throws and is reported as invalid.
                return doc.Root.Name.LocalName == "matrix";
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
