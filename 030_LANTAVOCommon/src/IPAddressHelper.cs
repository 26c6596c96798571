/*
 * Finds addresses for the local machine and its public side by several routes: host name
 * resolution, parsing the output of the route and nslookup commands, opening a TCP connection, or
 * asking HTTP endpoints what address the request came from. GetLocalIp picks one entry from
 * GetLocalIpAddress by preference, while GetLocalIP and GetPrimaryDNS both depend on RunApp
 * capturing a command's standard output. The two public-address methods share one pattern: try
 * each URL in order, keep the first non-blank body, log failures to the "Shell" logger, and close
 * reader, stream and response after every attempt. No state is kept between calls.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Net.Sockets;
using System.IO;
using System.Threading;

namespace LANTAVO.Common
{
    public class IPAddressHelper
    {
        public static string GetLocalIp()
        {
            string[] arrLocalIp = GetLocalIpAddress();
            foreach (string ip in arrLocalIp)
            {
                if (ip.StartsWith("10.80."))
                {
                    return ip;
                }
            }

            foreach (string ip in arrLocalIp)
            {
                if (ip.Contains("."))
                {
                    return ip;
                }
            }

            return "127.0.0.1";
        }

        /// <summary>
        /// 获取本机的IP地址
        /// </summary>
        public static string[] GetLocalIpAddress()
        {
            // The list is whatever resolving the machine's own host name yields, in that order,
            // and can include IPv6 entries. An empty array makes GetLocalIp fall back to
            // 127.0.0.1.
            IPAddress[] ips = Dns.GetHostAddresses(Dns.GetHostName());
            string[] items = new string[ips.Length];
            for (int i = 0; i < ips.Length; i++)
            {
                items[i] = ips[i].ToString();
            }
            return items;
        }

        /// <summary>
        /// 获取公网IP
        /// </summary>		
        /// <returns>公网IP</returns>
        public static string GetExtenalIpAddress()
        {
            string[] visitUrls = new string[] { "https://api.ipify.org" };
            // With every URL failing, the result is this sentinel string rather than null, so
            // callers must compare against it.
            string address = "NotGetExtenalIp";
            HttpWebResponse response = null;
            StreamReader reader = null;
            Stream stream = null;
            string text = string.Empty;
            foreach (var Url in visitUrls)
            {
                try
                {
                    WebRequest wReq = WebRequest.Create(Url);
                    // Timeout is in milliseconds, so each request may block for up to 5 seconds.
                    wReq.Timeout = 5000;
                    response = wReq.GetResponse() as HttpWebResponse;
                    // A 2xx status other than 200 is skipped without logging. Error statuses make
                    // GetResponse throw a WebException, which goes to the catch block instead.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        stream = response.GetResponseStream();
                        reader = default(StreamReader);
                        // Uses the charset named in the response header when there is one,
                        // otherwise StreamReader's default decoding.
                        if (response.CharacterSet == null)
                        {
                            reader = new StreamReader(stream);
                        }
                        else
                        {
                            reader = new StreamReader(stream, Encoding.GetEncoding(response.CharacterSet));
                        }
                        text = reader.ReadToEnd();
                        // The body is returned as sent, without trimming, so any whitespace around
                        // the address stays in the result.
                        if(!string.IsNullOrWhiteSpace(text))
                        {
                            address = text;
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    log4net.LogManager.GetLogger("Shell").Error("訪問" + Url + ex.Message + ex.StackTrace);                   
                }
                finally
                {
                    // Runs after every attempt, including the successful one that breaks. Setting
                    // each field back to null stops the next iteration from closing an object
                    // twice.
                    if (reader != null)
                    {
                        reader.Close();
                        reader = null;
                    }

                    if (stream != null)
                    {
                        stream.Close();
                        stream = null;
                    }
                    if (response != null)
                    {
                        response.Close();
                        response = null;
                    }
                }
            }

            return address;
        }

        /// <summary>
        /// 获取CN公网IP
        /// </summary>
        /// <returns></returns>
        public static string GetExtenalIpAddress_CN()
        {
            // URLs are tried in order: the first endpoint, then the public service as fallback.
            // The first non-blank body wins.
            string[] visitUrls = new string[] { "http://ipcheck.example:8100/test/getNameByOtherIp", "https://api.ipify.org" };
            string address = "NotGetExtenalIp";
            HttpWebResponse response = null;
            StreamReader reader = null;
            Stream stream = null;
            string text = string.Empty;
            foreach (var Url in visitUrls)
            {
                try
                {
                    WebRequest wReq = WebRequest.Create(Url);
                    wReq.Timeout = 5000;
                    response = wReq.GetResponse() as HttpWebResponse;
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        stream = response.GetResponseStream();
                        reader = default(StreamReader);
                        if (response.CharacterSet == null)
                        {
                            reader = new StreamReader(stream);
                        }
                        else
                        {
                            reader = new StreamReader(stream, Encoding.GetEncoding(response.CharacterSet));
                        }
                        text = reader.ReadToEnd();
                        if (!string.IsNullOrWhiteSpace(text))
                        {
                            address = text;
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    log4net.LogManager.GetLogger("Shell").Error("訪問" + Url + ex.Message + ex.StackTrace);

                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                        reader = null;
                    }

                    if (stream != null)
                    {
                        stream.Close();
                        stream = null;
                    }
                    if (response != null)
                    {
                        response.Close();
                        response = null;
                    }
                }
            }

            return address;
        }

        /// <summary>
        /// 获取本机IP
        /// </summary>
        public static string GetLocalIP()
        {
            string guessIP = Regex.Match(RunApp("route", "print", true), @"0.0.0.0\s+0.0.0.0\s+(\d+.\d+.\d+.\d+)\s+(\d+.\d+.\d+.\d+)").Groups[2].Value;
            if (!string.IsNullOrEmpty(guessIP))
            {
                return guessIP;
            }
            else
            {
                try
                {
                    // Connecting out makes the OS choose the outgoing interface, and the local
                    // endpoint's address is reported. Any failure, such as no network or an
                    // unresolvable host, returns null.
                    TcpClient tcpClient = new TcpClient();
                    tcpClient.Connect("www.baidu.com", 80);
                    string result = ((System.Net.IPEndPoint)tcpClient.Client.LocalEndPoint).Address.ToString();
                    tcpClient.Close();
                    return result;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// 获取首选DNS地址
        /// </summary>
        /// <returns></returns>
        public static string GetPrimaryDNS()
        {
            string message = RunApp("nslookup", "", true);
            // The first dotted four-number sequence anywhere in the command output is returned.
            // Null means nothing matched.
            Match m = Regex.Match(message, @"\d+\.\d+\.\d+\.\d+");
            if (m.Success)
            {
                return m.Value;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 执行外部命令
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="arguments"></param>
        public static string RunApp(string filename, string arguments, bool recordLog)
        {
            try
            {
                if (recordLog) { Trace.WriteLine(filename + " " + arguments); }
                Process proc = new Process();
                proc.StartInfo.FileName = filename;
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.Arguments = arguments;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.UseShellExecute = false;
                proc.Start();

                // Output is decoded with Encoding.Default rather than UTF-8.
                using (StreamReader sr = new StreamReader(proc.StandardOutput.BaseStream, Encoding.Default))
                {
                    // The process gets 100 ms. It is then killed if still running, and only what
                    // it had written to the pipe by then is read and returned.
                    Thread.Sleep(100);
                    if (!proc.HasExited)
                    {
                        proc.Kill();
                    }
                    string txt = sr.ReadToEnd();
                    sr.Close();
                    if (recordLog) { Trace.WriteLine(txt); }
                    return txt;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                // On failure the exception message is returned in place of output, so callers
                // receive text, never null or a thrown exception.
                return ex.Message;
            }
        }

    }
}
