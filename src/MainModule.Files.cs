/*
 * Loads plain-text settings from files in the application's startup folder into shared fields of
 * the class: the shop name, an API base, a query template, two image API bases and five response
 * texts. Each loader catches its own errors, so a missing or unreadable file leaves that field at
 * its previous value. Sencrypt and Sdecrypt turn strings to and from Base64 ciphertext using the
 * class's encryptor, decryptor and enc encoding. The remaining helpers load an IP list line by
 * line, append to or read the first line of a file, and format a mobile number with the 91 prefix.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using uPLibrary.Networking.M2Mqtt;
using System.Windows.Forms;
using RJCP.IO.Ports;
using RestSharp;
using System.Data.SQLite;

namespace QrDisplayFree
{
    public partial class MainModule
    {
        public void ReadShopName()
        {
            try
            {
                // Reads the whole file, so any trailing newline in it becomes part of shopName.
                shopName = File.ReadAllText(Application.StartupPath + "//ShopName.txt");
            }
            catch (Exception ex)
            {
            }
        }

        public void ReadAndroidApi()
        {
            try
            {
                androidApi = File.ReadAllText(Application.StartupPath + "//androidapi.txt");
            }
            catch (Exception ex)
            {
            }
        }

        public string paramsstr;

        public void Readparamsstr()
        {
            try
            {
                // The query template appended to androidApi, with {ORDERID}, {TIMESTAMP} and
                // {BANKRRN} filled in by the screens.
                paramsstr = File.ReadAllText(Application.StartupPath + "//paramsstr.txt");
            }
            catch (Exception ex)
            {
            }
        }

        public void ReadwifijpgApi()
        {
            try
            {
                wifijpgApi = File.ReadAllText(Application.StartupPath + "//jpgapi.txt");
                // Forces the base to end in "//", so that a later path can be appended directly; a
                // value that already ends that way is left alone.
                if (wifijpgApi.ToString().EndsWith("//") == false)
                {
                    wifijpgApi = wifijpgApi.ToString() + "//";
                }
            }
            catch (Exception ex)
            {
            }
        }

        public void ReadwifijpgApi1()
        {
            try
            {
                // Only the first line is used. An empty file makes strings[0] throw, which the
                // catch absorbs and leaves wifijpgApi1 unchanged.
                string[] strings = File.ReadAllLines(Application.StartupPath + "//jpgapi1.txt");
                wifijpgApi1 = strings[0];
                if (wifijpgApi1.ToString().EndsWith("//") == false)
                {
                    wifijpgApi1 = wifijpgApi1.ToString() + "//";
                }
            }
            catch (Exception ex)
            {
            }
        }

        public void ReadGrammar()
        {
            // Each of the five texts has its own try block, so a missing file skips only that text
            // and the later files are still read.
            try
            {
                successgrammar = File.ReadAllText(Application.StartupPath + "//success.txt");
            }
            catch (Exception ex)
            {
            }

            try
            {
                failgrammar = File.ReadAllText(Application.StartupPath + "//fail.txt");
            }
            catch (Exception ex)
            {
            }

            try
            {
                pendinggrammar = File.ReadAllText(Application.StartupPath + "//pending.txt");
            }
            catch (Exception ex)
            {
            }

            try
            {
                BlockGrammar = File.ReadAllText(Application.StartupPath + "//block.txt");
            }
            catch (Exception ex)
            {
            }

            try
            {
                UsedGrammar = File.ReadAllText(Application.StartupPath + "//used.txt");
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Encrypts the encoded bytes of str through a CryptoStream into memory and returns the
        /// result as Base64. A null or empty input, or any exception, yields "".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Sencrypt(string str)
        {
            string strReturn = "";
            string strSource = str;
            try
            {
                if (!string.IsNullOrEmpty(strSource))
                {
                    MemoryStream objMemoryStream = new MemoryStream();
                    CryptoStream objCryptoStream = new CryptoStream(objMemoryStream, encryptor, CryptoStreamMode.Write);
                    byte[] sourceBytes = enc.GetBytes(strSource);
                    objCryptoStream.Write(sourceBytes, 0, sourceBytes.Length);
                    // Writes the final padded block; without it the ciphertext in objMemoryStream
                    // would be incomplete when ToArray is called.
                    objCryptoStream.FlushFinalBlock();
                    strReturn = Convert.ToBase64String(objMemoryStream.ToArray());
                    objMemoryStream.Close();
                    objCryptoStream.Close();
                }
            }
            catch (Exception ex)
            {
            }
            return strReturn;
        }

        /// <summary>
        /// Reverses Sencrypt: decodes the Base64, runs it through decryptor and decodes the bytes
        /// with enc. Text that is not valid Base64, or that fails to decrypt, returns "".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Sdecrypt(string str)
        {
            string strReturn = "";
            try
            {
                byte[] arrBytes = Convert.FromBase64String(str);
                MemoryStream objMemoryStream = new MemoryStream(arrBytes);
                CryptoStream objCryptoStream = new CryptoStream(objMemoryStream, decryptor, CryptoStreamMode.Read);
                // The buffer is sized from the ciphertext length plus one. Reads repeat until the
                // stream ends, and only the intBytesRead bytes are decoded back into text.
                byte[] arrBuffer = new byte[arrBytes.Length + 1];
                int intBytesRead = 0, intRead;
                // Read returns 0 once the decrypted stream is exhausted, which ends the loop with
                // intBytesRead holding the plaintext length.
                while ((intRead = objCryptoStream.Read(arrBuffer, intBytesRead, arrBuffer.Length - intBytesRead)) > 0)
                {
                    intBytesRead += intRead;
                }
                objMemoryStream.Close();
                objCryptoStream.Close();
                strReturn = enc.GetString(arrBuffer, 0, intBytesRead);
            }
            catch (Exception ex)
            {
            }
            return strReturn;
        }

        public void Connect()
        {
        }

        /// <summary>
        /// Replaces each double quote with the literal text dbnewline, e.g. a"b becomes
        /// adbnewlineb. A null s throws.
        /// </summary>
        public string Rep(string s)
        {
            return s.Replace("\"", "dbnewline");
        }

        /// <summary>
        /// Refills ipList from IP_FILE, one entry per line, blank lines included. If the file is
        /// absent, ipList keeps its old contents. An error's message is put at the front of reqlog.
        /// </summary>
        public void readIPFromFile()
        {
            try
            {
                FileInfo fi = new FileInfo(IP_FILE);
                if (fi.Exists == true)
                {
                    ipList.Clear();
                    StreamReader rd = null;
                    rd = new StreamReader(IP_FILE);
                    while (rd.Peek() != -1)
                    {
                        ipList.Add(rd.ReadLine());
                    }
                    rd.Close();
                }
            }
            catch (Exception e)
            {
                reqlog = reqlog.Insert(0, e.Message);
            }
        }

        /// <summary>
        /// Keeps at most the last 10 characters and prefixes 91. For example, "0919876543210" (13
        /// characters) becomes "9876543210" and then "919876543210", while "12345" becomes
        /// "9112345". A null mobno throws.
        /// </summary>
        public string Add91(string mobno)
        {
            string str = null;
            string str1 = null;
            str = mobno;
            if (str.Length > 10)
            {
                str1 = str.Substring(str.Length - 10);
            }
            else
            {
                str1 = str;
            }
            str1 = "91" + str1;
            return str1;
        }

        public bool fileexist(string f)
        {
            FileInfo fi = new FileInfo(f);
            if (fi.Exists == true)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Appends str as a new line only when the file already exists; otherwise nothing is
        /// written and no file is created.
        /// </summary>
        public void WriteToFile(string str, string filename)
        {
            try
            {
                if (File.Exists(filename))
                {
                    StreamWriter sw = new StreamWriter(filename, true);
                    sw.WriteLine(str);
                    sw.Close();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Returns the file's first line as a string. A missing file or a read error gives "", and
        /// an empty file gives null, because ReadLine returns null at end of stream.
        /// </summary>
        public object ReadFromFile(string filename)
        {
            string str = "";
            try
            {
                FileInfo fi = new FileInfo(filename);
                if (fi.Exists == true)
                {
                    StreamReader sr = new StreamReader(filename);
                    str = sr.ReadLine();
                    sr.Close();
                }
            }
            catch (Exception ex)
            {
                str = "";
            }
            return str;
        }
    }
}
