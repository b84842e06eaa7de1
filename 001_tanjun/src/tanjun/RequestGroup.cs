/*
 * Serves one HttpListener request against a document root. ReadRequest maps the URL to a file
 * path, adding a directory index file when one exists, and buffers the query string and body.
 * SendResponse then deletes or writes the file for DELETE and PUT, runs a script as a child
 * process, sends a static file, or answers with an error. The caller must set req and res and call
 * ReadRequest before SendResponse, because path, querystring and bodybuff are filled there. For
 * scripts, IsExec and SetRunCGI choose scriptexe, SetEnvlist exports CGI variables through SetEnv,
 * and RunExec splits the process output into response headers and body.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using System.Diagnostics;
using System.Collections;

namespace testwebsv
{
    public class RequestGroup
    {
        /// <summary>
        /// Static, so it is shared by every instance. SendResponse locks on it, which makes
        /// responses from all instances run one at a time.
        /// </summary>
        private static Object lockobj = new Object();
        /// <summary>
        /// Prepended to the URL path with no separator, so "C:/www" plus "/a.html" gives
        /// "C:/www/a.html".
        /// </summary>
        public string docroot = null;
        public string curdir = null;
        public HttpListenerRequest req = null;
        public string path = null;
        public HttpListenerResponse res = null;
        /// <summary>
        /// Only reported as SERVER_PORT. It is never read from the request, so a caller on another
        /// port must set it.
        /// </summary>
        public string myport = "80";
        /// <summary>
        /// An interpreter command of one or two space-separated words, such as "perl" or "java
        /// -classpath". Empty means RunExec starts the file itself. IsExec and SetRunCGI write it
        /// and RunExec reads it.
        /// </summary>
        public string scriptexe = "";
        public string querystring = "";
        public string body = "";
        /// <summary>
        /// Raw request bytes. They are filled only for POST, HEAD and PUT, then written to the
        /// script's stdin or to the PUT target.
        /// </summary>
        private byte[] bodybuff;
        public RequestGroup(string docstr)
        {
            docroot = docstr;
        }

        public void ReadRequest()
        {
            int i;
            // Only element [1] is used as the query, so "/a.cgi?x=1?y=2" yields "x=1" and drops
            // the rest.
            string[] allurl = req.RawUrl.Split(new char[] { '?' });
            // Unescaped path with its leading slash, so "/docs/a%20b.html" becomes docroot +
            // "/docs/a b.html".
            path = docroot + req.Url.GetComponents(UriComponents.Path | UriComponents.KeepDelimiter, UriFormat.SafeUnescaped);
            // A directory URL without a trailing slash gets one, so the index lookup below applies
            // to it.
            if (Directory.Exists(path) && path.Substring(path.Length - 1, 1) != "/") path = path + "/";
            // Collapses the double slash produced when docroot ends in a slash. It is a single
            // pass, so "///" still leaves "//".
            path = path.Replace("//", "/");
            path = path.Replace('/', Path.DirectorySeparatorChar);
            // Runs only for directories, and the first existing index name in this order wins. If
            // none exists, path stays a directory, and File.Exists in SendResponse is false for
            // it.
            if (path.Substring(path.Length - 1, 1) == Path.DirectorySeparatorChar.ToString())
            {
                if (File.Exists(path + "index.html"))
                {
                    path = path + "index.html";
                }
                else if (File.Exists(path + "index.htm"))
                {
                    path = path + "index.htm";
                }
                else if (File.Exists(path + "index.cgi"))
                {
                    path = path + "index.cgi";
                }
                else if (File.Exists(path + "index.pl"))
                {
                    path = path + "index.pl";
                }
                else if (File.Exists(path + "index.php"))
                {
                    path = path + "index.php";
                }
                else if (File.Exists(path + "index.rb"))
                {
                    path = path + "index.rb";
                }
                else if (File.Exists(path + "index.py"))
                {
                    path = path + "index.py";
                }
                else if (File.Exists(path + "index.exe"))
                {
                    path = path + "index.exe";
                }
            }

            // The query is taken only for GET, so a POST URL's query leaves querystring as "".
            if (req.HttpMethod.ToLower() == "get" && allurl.Length >= 2)
            {
                querystring = allurl[1];
            }
            if (req.HttpMethod.ToLower() == "post" || (req.HttpMethod.ToLower() == "head") || (req.HttpMethod.ToLower() == "put"))
            {
                // Reads in 1024-byte chunks until Read returns 0, trims each chunk to its count,
                // then copies them into one array. For example, 2500 bytes arrive as chunks of
                // 1024, 1024 and 452.
                ArrayList bufflist = new ArrayList();
                int size = 0;
                while (true)
                {
                    byte[] buff = new byte[1024];
                    int c = req.InputStream.Read(buff, 0, buff.Length);
                    if (c <= 0) break;
                    size = size + c;

                    Array.Resize(ref buff, c);
                    bufflist.Add(buff);
                }
                bodybuff = new byte[size];
                int n = 0;
                for (i = 0; n < size && i < bufflist.Count; i++)
                {
                    byte[] bufftmp = (byte[])bufflist[i];
                    for (int j = 0; n < size && j < bufftmp.Length; n++, j++)
                    {
                        bodybuff[n] = bufftmp[j];
                    }
                }
                // Text form for reference. The undecoded bodybuff is what gets forwarded.
                body = Encoding.UTF8.GetString(bodybuff, 0, size);
            }
        }
        /// <summary>
        /// Matches the extension case-insensitively and sets scriptexe as a side effect. For .bat,
        /// .exe and .cgi it leaves scriptexe untouched, so it stays "" unless SetRunCGI fills it
        /// later.
        /// </summary>
        public bool IsExec(string ext)
        {
            bool isexec = false;
            string extl = ext.ToLower();
            if (extl == ".pl") { scriptexe = "perl"; isexec = true; }
            if (extl == ".php") { scriptexe = "php"; isexec = true; }
            if (extl == ".rb") { scriptexe = "ruby"; isexec = true; }
            if (extl == ".py") { scriptexe = "python"; isexec = true; }
            // Two words, which makes RunExec pass "-classpath" followed by a class path and a
            // class name.
            if (extl == ".class") { scriptexe = "java -classpath"; isexec = true; }
            if (extl == ".jar") { scriptexe = "java -classpath"; isexec = true; }
            if (extl == ".vbs") { scriptexe = "CScript //Nologo"; isexec = true; }
            if (extl == ".bat") { isexec = true; }
            if (extl == ".exe") { isexec = true; }
            if (extl == ".cgi") { isexec = true; }
            return isexec;
        }
        /// <summary>
        /// Reads the first line as Shift_JIS, drops its first two characters (the "#!"), and keeps
        /// the rest as scriptexe. It returns the matching script extension or "". For example,
        /// "#!/usr/bin/perl -w" gives scriptexe "/usr/bin/perl -w", fn "perl" and ".pl". An empty
        /// file makes ReadLine return null, so Trim throws and SendResponse answers 501.
        /// </summary>
        public string SetRunCGI(string path)
        {
            StreamReader cReader = new StreamReader(path, System.Text.Encoding.GetEncoding("Shift_JIS"));
            string line = cReader.ReadLine();
            line = line.Trim();
            scriptexe = line.Substring(2);
            scriptexe = scriptexe.Trim();
            cReader.Close();
            // GetFileName("/usr/bin/env perl") gives "env perl", and the first word is "env".
            string fn = Path.GetFileName(scriptexe).Split(new char[] { ' ' })[0];
            fn = fn.ToLower();
            string[] sarr = scriptexe.Split(new char[] { ' ' });
            // In the env form, the interpreter is the words after env joined again.
            // "#!/usr/bin/env python3" gives scriptexe "python3" and returns "", since "python3"
            // matches no listed name.
            if (fn == "env")
            {
                if (sarr.Length >= 2)
                {
                    for (int i = 1; i < sarr.Length; i++)
                    {
                        if (i == 1)
                        {
                            scriptexe = sarr[i];
                        }
                        else
                        {
                            scriptexe = scriptexe + " " + sarr[i];
                        }
                    }
                    if (sarr[1].ToLower() == "perl") { return ".pl"; }
                    if (sarr[1].ToLower() == "php") { return ".php"; }
                    if (sarr[1].ToLower() == "ruby") { return ".rb"; }
                    if (sarr[1].ToLower() == "python") { return ".py"; }
                }
            }
            else
            {
                if (fn == "perl") { return ".pl"; }
                if (fn == "php") { return ".php"; }
                if (fn == "ruby") { return ".rb"; }
                if (fn == "python") { return ".py"; }
            }
            return "";
        }

        /// <summary>
        /// Starts the script with stdout redirected, feeds it the body for POST or HEAD, and
        /// collects all output. It then splits that output at the first blank line into headers,
        /// applied to res, and the returned body.
        /// </summary>
        public byte[] RunExec(string path, string dirname)
        {
            // Quotes are removed because path is wrapped in quotes again when arguments are built.
            path = path.Replace("\"", "");
            ProcessStartInfo psInfo = new ProcessStartInfo();
            // Arguments are built below only when scriptexe has one or two words.
            String[] stbuf = scriptexe.Split(new char[] { ' ' });
            string fn = "";
            if (scriptexe == "")
            {
                fn = path;
            }
            else
            {
                fn = stbuf[0];
            }
            // A Unix interpreter path like "/usr/bin/perl" is cut to "perl", so Process.Start
            // looks it up by name in PATH.
            if (fn.ToLower().IndexOf("/usr") >= 0)
            {
                fn = Path.GetFileName(fn);
            }
            psInfo.FileName = fn;
            psInfo.WorkingDirectory = dirname;
            // Stdin is redirected only when a body will be written to it. PUT returns before
            // reaching here.
            if (req.HttpMethod.ToLower() == "post" || (req.HttpMethod.ToLower() == "head"))
            {
                psInfo.RedirectStandardInput = true;
            }
            else
            {
                psInfo.RedirectStandardInput = false;
            }
            psInfo.RedirectStandardOutput = true;
            psInfo.RedirectStandardError = false;
            psInfo.UseShellExecute = false;
            psInfo.CreateNoWindow = true;

            string csbuf = "";
            if (scriptexe != "")
            {
                // With one word, the only argument is the quoted path, giving perl "C:\www\a.pl".
                if (stbuf.Length == 1) { csbuf = "\"" + path + "\""; }
                if (stbuf.Length == 2)
                {
                    csbuf = stbuf[1];
                    // For "x.jar" this gives -classpath "dir\x.jar" "x". For "x.class" it gives
                    // -classpath "dir" "x". The jar branch needs the file name to have exactly one
                    // dot.
                    if (stbuf[0] == "java")
                    {
                        string diru = Path.GetDirectoryName(path);
                        string[] fnarr = Path.GetFileName(path).Split(new char[] { '.' });
                        if (fnarr.Length == 2 && fnarr[1].ToLower() == "jar")
                        {
                            csbuf = csbuf + " \"" + path + "\"" + " " + "\"" + fnarr[0] + "\"";
                        }
                        else
                        {
                            csbuf = csbuf + " \"" + diru + "\"" + " " + "\"" + fnarr[0] + "\"";
                        }
                    }
                    else
                    {
                        // Any other two-word interpreter gets its option, then the quoted path,
                        // such as //Nologo "C:\www\a.vbs".
                        csbuf = csbuf + " \"" + path + "\"";
                    }
                }
            }

            // If php-cgi.exe exists in any ';'-separated PATH directory, it is used instead of
            // php. The "\\\\" replace handles entries that already end in a backslash.
            if (psInfo.FileName == "php")
            {
                string[] dirpaths = Environment.GetEnvironmentVariable("PATH").Split(new char[] { ';' });
                for (int k = 0; dirpaths != null && k < dirpaths.Length; k++)
                {
                    if (System.IO.File.Exists((dirpaths[k].Trim() + "\\php-cgi.exe").Replace("\\\\", "\\")))
                    {
                        psInfo.FileName = "php-cgi";
                        break;
                    }
                }
            }

            psInfo.Arguments = csbuf;
            Process proc = Process.Start(psInfo);
            if (req.HttpMethod.ToLower() == "post" || (req.HttpMethod.ToLower() == "head"))
            {
                // The whole body is written, and closing stdin lets the script see end of input.
                proc.StandardInput.BaseStream.Write(bodybuff, 0, bodybuff.Length);
                proc.StandardInput.BaseStream.Close();
            }
            ArrayList bufflist = new ArrayList();
            int size = 0;
            {
                byte[] buff = new byte[1024];
                int c = proc.StandardOutput.BaseStream.Read(buff, 0, buff.Length);
                Array.Resize(ref buff, c);
                size = c;
                bufflist.Add(buff);
            }
            while (true)
            {
                byte[] buff = new byte[1024];
                int c = proc.StandardOutput.BaseStream.Read(buff, 0, buff.Length);
                if (c <= 0) break;
                size = size + c;

                Array.Resize(ref buff, c);
                bufflist.Add(buff);
            }
            // Stdout is drained fully before WaitForExit, so the wait starts only after the script
            // closes its output.
            proc.StandardOutput.BaseStream.Close();
            proc.WaitForExit();
            byte[] outbuf = new byte[size];
            int n = 0;
            int i, j;
            int crlfpos = 0;
            // Copies the chunks and records the first index after "\n\n" or "\r\n\r\n" as crlfpos.
            // For "A: b\r\n\r\nhi", crlfpos is 8, the index of 'h'. The earliest match sets 2, so
            // 0 means no blank line was found.
            for (i = 0; i < bufflist.Count; i++)
            {
                byte[] bufftmp = (byte[])bufflist[i];
                for (j = 0; n < size && j < bufftmp.Length; n++, j++)
                {
                    outbuf[n] = bufftmp[j];
                    if (crlfpos == 0)
                    {
                        if ((n >= 1 && outbuf[n - 1] == 0x0a && outbuf[n] == 0x0a) || (n >= 3 && (outbuf[n - 3] == 0x0d && outbuf[n - 2] == 0x0a && outbuf[n - 1] == 0x0d && outbuf[n] == 0x0a)))
                        {
                            crlfpos = n + 1;
                        }
                    }
                }
            }
            // Output starting with '<' (0x3c) is treated as having no header block, so all of it
            // becomes the body.
            if (size > 0 && outbuf[0] == 0x3c)
            {
                crlfpos = 0;
            }
            if (crlfpos != 0)
            {
                // The header bytes, including the blank line, are decoded as UTF-8 and applied to
                // res.
                byte[] head = new byte[crlfpos];
                for (i = 0; i < head.Length; i++) { head[i] = outbuf[i]; }
                string strhead = Encoding.UTF8.GetString(head, 0, head.Length);
                SetResponseHeader(strhead);
            }
            // The body is everything after the header block, or the whole output when crlfpos is
            // 0.
            byte[] bodybuf = new byte[size - crlfpos];
            for (i = 0; i < bodybuf.Length; i++) { bodybuf[i] = outbuf[crlfpos + i]; }
            return bodybuf;
        }
        /// <summary>
        /// Splits on LF, trims the remaining CR, and adds each "Name: value" line to res. It stops
        /// at the first empty line or the first line without a colon.
        /// </summary>
        public void SetResponseHeader(string str)
        {
            string[] slist = str.Split(new char[] { '\n' });
            for (int i = 0; i < slist.Length; i++)
            {
                if (slist[i] == "" || slist[i] == "\r") break;
                // Only the first colon splits, so "X: a:b" adds header "X" with value "a:b".
                int j = slist[i].IndexOf(":");
                if (j < 0) break;
                string head = slist[i].Substring(0, j);
                head = head.Trim();
                string val = slist[i].Substring(j + 1);
                val = val.Trim();
                res.AddHeader(head, val);
            }
        }
        public void SetEnv(string key, string value)
        {
            SampleSetEnvironmentVariable.SetEnvironmentVariableEx(key, value);
        }
        public string GetHeaderLine(string[] str)
        {
            int i;
            string rs = "";
            for (i = 0; i < str.Length; i++)
            {
                if (i == 0)
                {
                    rs = str[i];
                }
                else
                {
                    rs = rs + ", " + str[i];
                }
            }
            return rs;
        }
        /// <summary>
        /// Cookies become "a=1; b=2", the form of a request Cookie header.
        /// </summary>
        public string GetCookieLine(CookieCollection col)
        {
            int i;
            string rs = "";
            for (i = 0; i < col.Count; i++)
            {
                Cookie cookie = col[i];
                if (i == 0)
                {
                    rs = cookie.Name + "=" + cookie.Value;
                }
                else
                {
                    rs = rs + "; " + cookie.Name + "=" + cookie.Value;
                }
            }
            return rs;
        }
        /// <summary>
        /// Returns plain "Windows" for any platform or version not matched below, for example major
        /// version 10.
        /// </summary>
        private string GetOSString()
        {
            OperatingSystem os = System.Environment.OSVersion;
            string osString = "Windows";
            PlatformID pid = os.Platform;
            switch (pid)
            {
                case PlatformID.Win32Windows:
                    // Windows 95、Windows 98またはWindows Me系
                    if (os.Version.Major == 4)
                    {
                        switch (os.Version.Minor)
                        {
                            case 0:
                                osString = "Windows 95";
                                break;
                            case 10:
                                osString = "Windows 98";
                                break;
                            case 90:
                                osString = "Windows Me";
                                break;
                        }
                    }
                    break;
                case PlatformID.Win32NT:
                    // Windows NTまたはWindows 2000またはWindows XPまたはWindows Server 2003
                    if (os.Version.Major == 4)
                    {
                        osString = "Windows NT 4.0";
                    }
                    else if (os.Version.Major == 5)
                    {
                        switch (os.Version.Minor)
                        {
                            case 0:
                                osString = "Windows 2000";
                                break;
                            case 1:
                                osString = "Windows XP";
                                break;
                            case 2:
                                osString = "Windows Server 2003";
                                break;
                            default:
                                break;
                        }
                    }
                    else if (os.Version.Major == 6 && os.Version.Minor == 0)
                    {
                        osString = "Windows Vista";
                    }
                    break;
            }
            return osString;
        }

        /// <summary>
        /// Gives every variable a value on each call, using "" when the request lacks the source.
        /// </summary>
        public void SetEnvlist(string ext)
        {
            if (querystring != null && querystring != "")
            {
                SetEnv("QUERY_STRING", querystring);
            }
            else
            {
                SetEnv("QUERY_STRING", "");
            }
            if (req.HttpMethod != null)
            {
                SetEnv("REQUEST_METHOD", req.HttpMethod);
            }
            else
            {
                SetEnv("REQUEST_METHOD", "");
            }
            if (req.AcceptTypes != null)
            {
                string str = GetHeaderLine(req.AcceptTypes);
                SetEnv("HTTP_ACCEPT", str);
            }
            else
            {
                SetEnv("HTTP_ACCEPT", "");
            }
            // ContentLength64 is -1 when the length is unknown, so only a positive size is
            // exported.
            if (req.ContentLength64 > 0)
            {
                string str = req.ContentLength64.ToString();
                SetEnv("CONTENT_LENGTH", str);
            }
            else
            {
                SetEnv("CONTENT_LENGTH", "");
            }
            if (req.Cookies != null && req.Cookies.Count > 0)
            {
                string str = GetCookieLine(req.Cookies);
                SetEnv("HTTP_COOKIE", str);
            }
            else
            {
                SetEnv("HTTP_COOKIE", "");
            }
            if (req.UserLanguages != null)
            {
                string str = GetHeaderLine(req.UserLanguages);
                SetEnv("HTTP_ACCEPT_LANGUAGE", str);
            }
            else
            {
                SetEnv("HTTP_ACCEPT_LANGUAGE", "");
            }
            if (req.UrlReferrer != null)
            {
                SetEnv("HTTP_REFERER", req.UrlReferrer.ToString());
            }
            else
            {
                SetEnv("HTTP_REFERER", "");
            }
            if (req.UserAgent != null)
            {
                SetEnv("HTTP_USER_AGENT", req.UserAgent);
            }
            else
            {
                SetEnv("HTTP_USER_AGENT", "");
            }
            if (req.UserHostAddress != null)
            {
                string str = req.UserHostAddress.Split(new char[] { ':' })[0];
                SetEnv("SERVER_ADDR", str);
            }
            else
            {
                SetEnv("SERVER_ADDR", "");
            }
            SetEnv("SERVER_PORT", myport);
            if (req.UserHostName != null)
            {
                SetEnv("SERVER_NAME", req.UserHostName);
            }
            else
            {
                SetEnv("SERVER_NAME", "");
            }
            // A fixed string, whatever protocol version the request used.
            SetEnv("SERVER_PROTOCOL", "HTTP/1.0");
            SetEnv("SERVER_SOFTWARE", "Tanjun/1.0 (" + GetOSString() + ")");
            string str2 = docroot.Replace('\\', '/');
            SetEnv("DOCUMENT_ROOT", str2);
            if (req.ContentType != null)
            {
                SetEnv("CONTENT_TYPE", req.ContentType);
            }
            else
            {
                SetEnv("CONTENT_TYPE", "");
            }
            SetEnv("REMOTE_ADDR", req.RemoteEndPoint.Address.ToString());
            // An absolute path to the resolved file, including any index name added, written with
            // forward slashes.
            string str3 = Path.GetFullPath(path);
            str3 = str3.Replace('\\', '/');
            SetEnv("SCRIPT_FILENAME", str3);
            // The raw URL before '?', still percent-encoded, and without any index file name
            // added.
            string[] rawurl = req.RawUrl.Split(new char[] { '?' });
            if (rawurl != null)
            {
                SetEnv("SCRIPT_NAME", rawurl[0]);
            }
            else
            {
                SetEnv("SCRIPT_NAME", "");
            }
        }
        /// <summary>
        /// Works only after ReadRequest has set path and bodybuff. Every branch closes res, which
        /// ends the response.
        /// </summary>
        public void SendResponse()
        {
            lock (lockobj)
            {
                // DELETE returns 200 after deleting, 204 when the file is absent, or 500 on an
                // exception, and sends no body.
                if (req.HttpMethod.ToLower() == "delete")
                {
                    try
                    {
                        if (File.Exists(path))
                        {
                            File.Delete(path);
                            res.StatusCode = 200;
                        }
                        else
                        {
                            res.StatusCode = 204;
                        }
                    }
                    catch (Exception)
                    {
                        res.StatusCode = 500;
                    }
                    res.Close();
                    return;
                }
                // PUT returns 201 for a new file or 200 for a replaced one. A missing directory
                // makes WriteAllBytes throw, giving 500.
                if (req.HttpMethod.ToLower() == "put")
                {
                    try
                    {
                        if (File.Exists(path))
                        {
                            File.WriteAllBytes(path, bodybuff);
                            res.StatusCode = 200;
                        }
                        else
                        {
                            File.WriteAllBytes(path, bodybuff);
                            res.StatusCode = 201;
                        }
                    }
                    catch (Exception)
                    {
                        res.StatusCode = 500;
                    }
                    res.Close();
                    return;
                }
                string ext = System.IO.Path.GetExtension(path);
                byte[] outbytes = null;
                try
                {
                    // Scripts are picked by extension before any existence check. A missing script
                    // makes SetRunCGI or Process.Start throw, which is answered with 501.
                    if (IsExec(ext))
                    {
                        // For .cgi, the first line decides scriptexe. The returned extension goes
                        // to SetEnvlist.
                        if (ext.ToLower() == ".cgi")
                        {
                            ext = SetRunCGI(path);
                        }
                        string dirname = System.IO.Path.GetDirectoryName(path);
                        SetEnvlist(ext);
                        byte[] ba = RunExec(path, dirname);
                        // For HEAD the script still runs, but its output is dropped and the status
                        // keeps its default.
                        if (req.HttpMethod.ToLower() != "head")
                        {
                            res.OutputStream.Write(ba, 0, ba.Length);
                            res.StatusCode = 200;
                        }
                    }
                    else if (File.Exists(path))
                    {
                        // The content type comes from the extension through Mime.GetMimeType.
                        string mime = Mime.GetMimeType(ext);
                        res.AddHeader("Content-Type", mime);
                        outbytes = File.ReadAllBytes(path);
                        if (req.HttpMethod.ToLower() != "head")
                        {
                            res.OutputStream.Write(outbytes, 0, outbytes.Length);
                            res.StatusCode = 200;
                        }
                    }
                    else
                    {
                        // If docroot holds error.html, it is sent with the default status.
                        // Otherwise the 404 message is UTF-16 text with no content type set.
                        if (req.HttpMethod.ToLower() != "head")
                        {
                            if (File.Exists(Path.Combine(docroot, "error.html")))
                            {
                                outbytes = File.ReadAllBytes(Path.Combine(docroot, "error.html"));
                                string mime = Mime.GetMimeType(".html");
                                res.AddHeader("Content-Type", mime);
                            }
                            else
                            {
                                res.StatusCode = 404;
                                string str = "Not Found. " + path;
                                outbytes = System.Text.Encoding.Unicode.GetBytes(str);
                            }
                            res.OutputStream.Write(outbytes, 0, outbytes.Length);
                        }
                    }
                }
                catch (Exception)
                {
                    // Setting the status or writing can itself throw once output has started. The
                    // inner catch swallows that so res.Close below still runs.
                    try
                    {
                        res.StatusCode = 501;
                        string str = "Error.";
                        outbytes = System.Text.Encoding.Unicode.GetBytes(str);
                        res.OutputStream.Write(outbytes, 0, outbytes.Length);
                    }
                    catch (Exception)
                    {
                    }
                }
                res.Close();
            }
        }
    }
}
