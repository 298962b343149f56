/*
 * Sends HTTP POST, GET and HEAD requests and streamed file downloads through BestHTTP, with Http
 * as the static entry point that forwards to BestHttp. Each method first gives the uri a leading
 * slash, builds a Uri from host, port and path, then creates an HTTPRequest whose completion
 * delegate turns the response into data or an Error before sending. Download appends streamed
 * fragments to dest + ".download" and renames that file to dest when streaming finishes. Info
 * returns only the status code and ETag. No state is shared between calls, and each callback runs
 * later, after the method has returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BestHTTP;

namespace Playground.Transport {
    /// <summary>
    /// Thin wrappers over BestHTTP. Each call returns at once, and the callback later gets the body
    /// or an Error mapped from the status.
    /// </summary>
    public class BestHttp {
        public BestHttp() { }

        public static void Post(string host, int port, string uri,
                byte[] data, ReqByteDel del) {
            if (!uri.StartsWith("/")) {
                uri = "/" + uri;
            }
            // host must include the scheme, or Uri rejects the string.
            Uri url = new Uri(host + ":" + port + uri);

            HTTPRequest req = new HTTPRequest(url,
                HTTPMethods.Post,
                delegate (HTTPRequest request, HTTPResponse rsp) {
                    // With a null del the request is still sent, but its outcome is dropped
                    // without being reported.
                    if (del != null) {
                        if (rsp != null && rsp.IsSuccess) {
                            del(rsp.Data, Error.NONE);
                        } else { // Client error
                            if (rsp != null) {
                                // The exception is only logged when a response object exists. A
                                // request with no response goes to the outer else branch and
                                // reports NET_GENERIC without logging.
                                if (request.Exception != null) {
                                    UnityEngine.Debug.LogWarning("[Playground] Handled Exception: " + request.Exception.Message + "\n" + request.Exception.StackTrace);
                                }
                                // For example, 404 reports NET_CONN_FAILED, 503 reports
                                // NET_FILE_INVALID, and a non-success code under 400 reports
                                // NET_GENERIC.
                                var statusCode = rsp.StatusCode;
                                // 4xx maps to NET_CONN_FAILED and 5xx to NET_FILE_INVALID; other
                                // non-success codes and missing responses map to NET_GENERIC.
                                if (statusCode >= 400 && statusCode < 500) {
                                    del(null, Error.NET_CONN_FAILED);
                                }
                                else if (statusCode >= 500) {
                                    del(null, Error.NET_FILE_INVALID);
                                } else {
                                    del(null, Error.NET_GENERIC);
                                }
                            } else {
                                del(null, Error.NET_GENERIC);
                            }
                        }
                    }
                });

            // The JSON content type is set no matter what the bytes contain. The body is passed
            // through unchanged as RawData.
            req.AddHeader("Content-Type", "application/json");
            req.RawData = data;
            // Send returns at once, so the caller must not expect del to have run yet.
            req.Send();
        }
        /// <summary>
        /// Follows the same path and error mapping as Post but sends no body. Its warning also
        /// names the URL that was tried.
        /// </summary>
        public static void Get(string host, int port, string uri, ReqByteDel del) {
            if (!uri.StartsWith("/")) {
                uri = "/" + uri;
            }
            Uri url = new Uri(host + ":" + port + uri);

            HTTPRequest request = new HTTPRequest(url,
                HTTPMethods.Get,
                delegate (HTTPRequest req, HTTPResponse rsp) {
                    if (del != null) {
                        if (rsp != null && rsp.IsSuccess) {
                            del(rsp.Data, Error.NONE);
                        } else { // Client error
                            if (rsp != null) {
                                if (req.Exception != null) {
                                    UnityEngine.Debug.LogWarning("[Playground] Handled Exception: " + req.Exception.Message + "\nConnecting to: " + url + "\n" + req.Exception.StackTrace);
                                }
                                var statusCode = rsp.StatusCode;
                                if (statusCode >= 400 && statusCode < 500) {
                                    del(null, Error.NET_CONN_FAILED);
                                } else if (statusCode >= 500) {
                                    del(null, Error.NET_FILE_INVALID);
                                } else {
                                    del(null, Error.NET_GENERIC);
                                }
                            } else {
                                del(null, Error.NET_GENERIC);
                            }
                        }
                    }
                });

            request.Send();
        }
        /// <summary>
        /// The callback may run several times for one download. Each run appends the fragments it
        /// receives, and only the final run moves the file and calls del.
        /// </summary>
        public static void Download(string host, int port, string uri, string dest,
            ReqFileInfoDel del, ReqFloatDel progDel = null) {

            if (!uri.StartsWith("/")) {
                uri = "/" + uri;
            }
            Uri url = new Uri(host + ":" + port + uri);

            // Path.GetDirectoryName returns an empty string for a bare file name, which
            // CreateDirectory rejects.
            if (!Directory.Exists(Path.GetDirectoryName(dest))) {
                Directory.CreateDirectory(Path.GetDirectoryName(dest));
            }
            // Stale partial data is removed first because fragments are appended to the .download
            // file.
            if (File.Exists(dest + ".download")) {
                File.Delete(dest + ".download");
            }

            // No method is passed to this constructor, so the library's default request method is
            // used.
            HTTPRequest req = new HTTPRequest(url,
                delegate (HTTPRequest request, HTTPResponse resp) {
                    // When a response is not successful, del gets NET_DOWNLOAD_FAILED only if resp
                    // is null or streaming has finished. This keeps an unfinished failing stream
                    // from reporting its failure more than once.
                    if (resp != null && resp.IsSuccess) {
                        List<byte[]> fragments = resp.GetStreamedFragments();

                        // Write out what we've got
                        if (fragments != null) {
                            // Append mode is used because each callback run adds its fragments to
                            // the bytes already written.
                            using (FileStream fs = new FileStream(dest + ".download", FileMode.Append)) {
                                foreach (byte[] data in fragments) {
                                    fs.Write(data, 0, data.Length);
                                }
                            }
                        }

                        if (resp.IsStreamingFinished) {
                            // File.Move fails if the target exists, so the old file is deleted
                            // first.
                            if (File.Exists(dest)) {
                                File.Delete(dest);
                            }
                            // The partial file only becomes dest after all fragments are on disk.
                            // An interrupted download leaves just the .download file.
                            File.Move(dest + ".download", dest);

                            // On success del gets no data, only Error.NONE, because the result is
                            // the file at dest.
                            if (del != null) del(null, Error.NONE);
                        }
                        else if (progDel != null) progDel(0.5f, Error.NONE);

                    } else if (del != null && (resp == null || resp.IsStreamingFinished)) del(null, Error.NET_DOWNLOAD_FAILED);
                });

            // With streaming on, the data is read through GetStreamedFragments instead of a single
            // Data buffer held in memory.
            req.UseStreaming = true;
            // Fragments are delivered in 1 MiB chunks, for example a 3.5 MiB file arrives in four
            // chunks.
            req.StreamFragmentSize = 1 * 1024 * 1024; // 1 megabyte
            req.DisableCache = true; // already saving to a local stream
            req.Send();
        }
        /// <summary>
        /// Uses HEAD, so only headers come back. On success del receives a two-key dictionary, and
        /// on failure it receives null with an error.
        /// </summary>
        public static void Info(string host, int port, string uri,
                string pkgName, ReqFileInfoDel del) {
            if (!uri.StartsWith("/")) {
                uri = "/" + uri;
            }
            Uri url = new Uri(host + ":" + port + uri);

            HTTPRequest request = new HTTPRequest(url,
                HTTPMethods.Head,
                delegate (HTTPRequest req, HTTPResponse rsp) {
                    if (del != null) {
                        if (rsp != null && rsp.IsSuccess) {
                            // A new dictionary is built for each response, so callers may keep or
                            // change it.
                            Dictionary<string, string> info = new Dictionary<string, string>();
                            // The status code is stored as a string, and etag is null if the
                            // header is absent.
                            info["responsecode"] = string.Empty + rsp.StatusCode;
                            info["etag"] = rsp.GetFirstHeaderValue("etag");
                            del(info, Error.NONE);

                        } else { // Client error
                            // Unlike Post and Get, this path does not log the request's exception.
                            if (rsp != null) {
                                var statusCode = rsp.StatusCode;
                                if (statusCode >= 400 && statusCode < 500) {
                                    del(null, Error.NET_CONN_FAILED);
                                } else if (statusCode >= 500) {
                                    del(null, Error.NET_FILE_INVALID);
                                } else {
                                    del(null, Error.NET_GENERIC);
                                }
                            } else {
                                del(null, Error.NET_GENERIC);
                            }
                        }
                    }
                });
            request.Send();
        }
    }

    /// <summary>
    /// The public entry point forwards every call unchanged to BestHttp.
    /// </summary>
    public static class Http {
        /// <summary>
        /// The arguments pass through unchanged, so host must carry the scheme here as well.
        /// </summary>
        public static void Post(string host, int port, string uri, byte[] data, ReqByteDel del) {
            BestHttp.Post(host, port, uri, data, del);
        }
        public static void Get(string host, int port, string uri, ReqByteDel del) {
            BestHttp.Get(host, port, uri, del);
        }
        public static void Download(string host, int port, string uri, string dest,
            ReqFileInfoDel del, ReqFloatDel progDel = null) {
            BestHttp.Download(host, port, uri, dest, del, progDel);
        }
        public static void Info(string host, int port, string uri,
                string pkgName, ReqFileInfoDel del) {
            BestHttp.Info(host, port, uri, pkgName, del);
        }
    }
}
