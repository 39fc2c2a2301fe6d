/*
 * Loads the program's settings from plain-text files beside the executable into public fields of
 * the shared MainModule partial class, and converts bitmaps to 16-bit RGB565 pixel bytes. Each
 * Read method builds its path from Application.StartupPath, parses the file text, and either
 * assigns the field or falls back to a default. Most of them also write the default to a new file
 * when it is missing, so the first run leaves a full set of editable files. Every Read method
 * swallows its exceptions with an empty catch, so none of them throws, and a caller cannot tell a
 * value read from disk from a fallback. The Read methods share no state with each other and can
 * run in any order.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Drawing;

namespace QrDisplayFree
{
    public partial class MainModule
    {
        #region TELEGRAM

        /// <summary>
        /// The six at* fields start as empty strings. Each stays empty unless its Read method finds
        /// a file with non-whitespace text, because values are trimmed on load.
        /// </summary>
        public string atwelcome = "";
        public string atpending = "";
        public string atsuccess = "";
        public string atfail = "";
        public string atcancel = "";
        public string atqr = "";
         

        /// <summary>
        /// All six Read methods in this region follow one pattern. If the file exists, they trim
        /// its whole text into the field. If it is missing, they set the field to "" and create an
        /// empty file, so the next run takes the read branch and gets the same "" result. On any
        /// exception they set the field to "".
        /// </summary>
        public void Readatfail()
        {
            try
            {
                if(File.Exists(Application.StartupPath+ "//" + "atfail.txt"))
                {
                    string data = File.ReadAllText(Application.StartupPath + "//" + "atfail.txt");
                    atfail = data.Trim();
                }
                else
                {
                    atfail = "";
                    // If creating the file fails, for example in a read-only install folder, the
                    // catch assigns "" again, so the field ends up the same whether or not the
                    // write succeeds.
                    File.WriteAllText(Application.StartupPath + "//" + "atfail.txt", "");
                }
            }
            catch
            {
                atfail = "";
            }
        }

         
        /// <summary>
        /// Same pattern as Readatfail, applied to atcancel and atcancel.txt.
        /// </summary>
        public void Readatcancel()
        {
            try
            {
                if (File.Exists(Application.StartupPath + "//" + "atcancel.txt"))
                {
                    string data = File.ReadAllText(Application.StartupPath + "//" + "atcancel.txt");
                    atcancel = data.Trim();
                }
                else
                {
                    atcancel = "";
                    File.WriteAllText(Application.StartupPath + "//" + "atcancel.txt", "");
                }
            }
            catch
            {
                atcancel = "";
            }
        }
         
        /// <summary>
        /// Same pattern as Readatfail, applied to atqr and atqr.txt. Trimming strips a trailing
        /// newline that a text editor may add.
        /// </summary>
        public void Readatqr()
        {
            try
            {
                if (File.Exists(Application.StartupPath + "//" + "atqr.txt"))
                {
                    string data = File.ReadAllText(Application.StartupPath + "//" + "atqr.txt");
                    atqr = data.Trim();
                }
                else
                {
                    atqr = "";
                    File.WriteAllText(Application.StartupPath + "//" + "atqr.txt", "");
                }
            }
            catch
            {
                atqr = "";
            }
        }
         
        /// <summary>
        /// Same pattern as Readatfail, applied to atsuccess and atsuccess.txt.
        /// </summary>
        public void Readatsuccess()
        {
            try
            {
                if (File.Exists(Application.StartupPath + "//" + "atsuccess.txt"))
                {
                    string data = File.ReadAllText(Application.StartupPath + "//" + "atsuccess.txt");
                    atsuccess = data.Trim();
                }
                else
                {
                    atsuccess = "";
                    File.WriteAllText(Application.StartupPath + "//" + "atsuccess.txt", "");
                }
            }
            catch
            {
                atsuccess = "";
            }
        }
         
        /// <summary>
        /// Same pattern as Readatfail, applied to atpending and atpending.txt.
        /// </summary>
        public void Readatpending()
        {
            try
            {
                if (File.Exists(Application.StartupPath + "//" + "atpending.txt"))
                {
                    string data = File.ReadAllText(Application.StartupPath + "//" + "atpending.txt");
                    atpending = data.Trim();
                }
                else
                {
                    atpending = "";
                    File.WriteAllText(Application.StartupPath + "//" + "atpending.txt", "");
                }
            }
            catch
            {
                atpending = "";
            }
        }
         
        /// <summary>
        /// Same pattern as Readatfail, applied to atwelcome and atwelcome.txt.
        /// </summary>
        public void Readatwelcome()
        {
            try
            {
                if (File.Exists(Application.StartupPath + "//" + "atwelcome.txt"))
                {
                    string data = File.ReadAllText(Application.StartupPath + "//" + "atwelcome.txt");
                    atwelcome = data.Trim();
                }
                else
                {
                    atwelcome = "";
                    File.WriteAllText(Application.StartupPath + "//" + "atwelcome.txt", "");
                }
            }
            catch
            {
                atwelcome = "";
            }
        }

        #endregion

        /// <summary>
        /// These three streams start null, and none of the Read methods assigns them.
        /// </summary>
        public MemoryStream Streamqrbackground;
        public MemoryStream Streamcurrency;
        public MemoryStream Streambhimupi;
        public object lockscreen = new object();
        public string readserialdata = "";

        #region IMAGE_EXTENSION

        /// <summary>
        /// Stays null until ReadimageExtensions runs. After that call it always holds an array,
        /// from the file or from the five-entry default.
        /// </summary>
        public string[] imageExtensions;
         
        /// <summary>
        /// Loads one extension per line from extensions.txt. Lines are kept exactly as written,
        /// with no trimming or lower-casing, so ".JPG" and ".jpg" are separate entries.
        /// </summary>
        public void ReadimageExtensions()
        {
            try
            {
                if (File.Exists(Application.StartupPath + "//" + "extensions.txt"))
                {
                    imageExtensions = File.ReadAllLines(Application.StartupPath + "//" + "extensions.txt");
                    if (imageExtensions == null)
                    {
                        imageExtensions = new string[] { ".jpg", ".jpeg", ".bmp", ".png", ".gif" };
                    }
                    // Only a completely empty file falls back here. A file holding a single blank
                    // line gives Length 1, so the array keeps one empty-string entry instead of
                    // the defaults.
                    if (imageExtensions.Length == 0)
                    {
                        imageExtensions = new string[] { ".jpg", ".jpeg", ".bmp", ".png", ".gif" };
                    }
                }
                else
                {
                    imageExtensions = new string[] { ".jpg", ".jpeg", ".bmp", ".png", ".gif" };
                    // The defaults are written one per line, so on the next run ReadAllLines
                    // returns the same five entries.
                    File.WriteAllLines(Application.StartupPath + "//" + "extensions.txt", imageExtensions);
                }

            }
            catch
            {
                // A read or write error still leaves the five defaults in place, so
                // imageExtensions is never left null after this method runs.
                imageExtensions = new string[] { ".jpg", ".jpeg", ".bmp", ".png", ".gif" };
            }
        }

        #endregion

        #region MQTT

        /// <summary>
        /// Null until assigned; the Read methods only load the connection strings (mqttdomain,
        /// mqttport and the rest), not this client.
        /// </summary>
        public uPLibrary.Networking.M2Mqtt.MqttClient mqttClient;
         
        /// <summary>
        /// Packs each pixel into 16 bits: the top 5 bits of red, the top 6 of green and the top 5
        /// of blue. Pixels are written row by row, from the top-left corner across each row, so the
        /// output length is width × height × 2. For example, a 320×240 bitmap gives 153600 bytes.
        /// GetPixel is called once per pixel, so the cost grows with the pixel count.
        /// </summary>
        public byte[] RGB565(Bitmap bmp)
        {
            int w = bmp.Width, h = bmp.Height;
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter bw = new BinaryWriter(ms))
            {
                for (int y = 0; y < h; y++)
                {
                    for (int x = 0; x < w; x++)
                    {
                        Color c = bmp.GetPixel(x, y);
                        // Worked example for c = (255, 128, 64): 255>>3 = 31, shifted by 11 gives
                        // 63488. 128>>2 = 32, shifted by 5 gives 1024. 64>>3 = 8. The OR of these
                        // is 64520 (0xFC08). The low bits of each channel are dropped, so red 248
                        // through 255 all map to 31.
                        ushort u = (ushort)(((c.R >> 3) << 11) | ((c.G >> 2) << 5) | (c.B >> 3));
                        // BinaryWriter writes a ushort little-endian, so 0xFC08 becomes the bytes
                        // 0x08 and then 0xFC. A receiver expecting big-endian pixels would need
                        // the byte pairs swapped.
                        bw.Write(u);
                    }
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Raw text of DisplayType.txt, set only by ReadDisplayType.
        /// </summary>
        public string displayType;
         
        public void ReadDisplayType()
        {
            try
            {
                // There is no existence check or default file here. If the file is missing,
                // displayType keeps its previous value, which is null before the first successful
                // read.
                // The text is not trimmed, so a trailing newline in the file becomes part of
                // displayType.
                displayType = File.ReadAllText(Application.StartupPath + "//" + "DisplayType.txt");
            }
            catch
            {
            }
        }

        public string androidApi;
        public string wifijpgApi;
        public string wifijpgApi1;

        /// <summary>
        /// Filled only by Readplayaudio; false until then because it is a bool field.
        /// </summary>
        public bool playaudio;
         
        /// <summary>
        /// Reads a delay count, defaulting to 3000, from usbdelayintimeafterconnect.txt.
        /// Convert.ToInt32 accepts surrounding whitespace, so "3000\r\n" parses to 3000. Text such
        /// as "3s" or an empty file throws FormatException, and the catch sets 3000. Negative
        /// numbers are accepted as written.
        /// </summary>
        public void Readusbdisplaysenddelaytimeafterconnect()
        {
            try
            {
                if (File.Exists(Application.StartupPath + "//" + "usbdelayintimeafterconnect.txt"))
                {
                    string data1 = File.ReadAllText(Application.StartupPath + "//" + "usbdelayintimeafterconnect.txt");
                    usbdisplaysenddelaytimeafterconnect = Convert.ToInt32(data1);
                }
                else
                {
                    usbdisplaysenddelaytimeafterconnect = 3000;
                    File.WriteAllText(Application.StartupPath + "//" + "usbdelayintimeafterconnect.txt", "3000");
                }
            }
            catch
            {
                usbdisplaysenddelaytimeafterconnect = 3000;
            }
        }

         
        /// <summary>
        /// Convert.ToBoolean accepts "true" or "false" in any letter case, with surrounding
        /// whitespace. Any other text, including "1" or "yes", throws, and the catch sets false.
        /// </summary>
        public void Readplayaudio()
        {
            try
            {
                if (File.Exists(Application.StartupPath + "//" + "playaudio.txt"))
                {
                    string data1 = File.ReadAllText(Application.StartupPath + "//" + "playaudio.txt");
                    playaudio = Convert.ToBoolean(data1);
                }
                else
                {
                    playaudio = false;
                    File.WriteAllText(Application.StartupPath + "//" + "playaudio.txt", "false");
                }
            }
            catch
            {
                playaudio = false;
            }
        }
        /// <summary>
        /// r, g and b are filled by Readcolorr, Readcolorg and Readcolorb. imagesize is filled by
        /// Readimagesize, which uses -1 as its default.
        /// </summary>
        public int r;
        public int g;
        public int imagesize;
        public int b;

        public string welcomeText;
        public string companyName;
        public string shopName;

        public string mqttdomain;
        public string mqttport;
        public string mqttusername;
        public string mqttpassword;
        public string mqtttopic;

        /// <summary>
        /// Stays null until ReadChunk succeeds, because ReadChunk's catch does not assign a
        /// fallback.
        /// </summary>
        public string[] chunk;

        public string callconsoletype;
        public int usbdisplaysenddelaytimeafterconnect;

        /// <summary>
        /// Set by ReadserialType; the fallback value is 1.
        /// </summary>
        public int serialType;

        public int chunkSize;
        public int delayinmillisecond;

        public bool portrait;

         
        /// <summary>
        /// Parses serialtype.txt as an integer, using the same whitespace and failure rules as
        /// Readusbdisplaysenddelaytimeafterconnect. Missing, unparsable or unreadable content all
        /// give 1.
        /// </summary>
        public void ReadserialType()
        {
            try
            {
                if (File.Exists(Application.StartupPath + "//" + "serialtype.txt"))
                {
                    string data1 = File.ReadAllText(Application.StartupPath + "//" + "serialtype.txt");
                    serialType = Convert.ToInt32(data1);
                }
                else
                {
                    serialType = 1;
                    File.WriteAllText(Application.StartupPath + "//" + "serialtype.txt", "1");
                }
            }
            catch
            {
                serialType = 1;
            }
        }

         
        /// <summary>
        /// The value is kept as untrimmed text, so a file holding "0\r\n" does not equal the
        /// default "0". On an exception callconsoletype keeps its previous value, which is null if
        /// it was never loaded.
        /// </summary>
        public void Readcallconsoletype()
        {
            try
            {
                if (File.Exists(Application.StartupPath + "//" + "calltokentype.txt"))
                {
                    callconsoletype = File.ReadAllText(Application.StartupPath + "//" + "calltokentype.txt");
                }
                else
                {
                    callconsoletype = "0";
                    File.WriteAllText(Application.StartupPath + "//" + "calltokentype.txt", "0");
                }
            }
            catch
            {
            }
        }
         
        /// <summary>
        /// Missing, unparsable or unreadable content gives 2000. Zero or negative values in the
        /// file are accepted unchanged, because there is no range check.
        /// </summary>
        public void ReadchunkSize()
        {
            try
            {
                if (File.Exists(Application.StartupPath + "//" + "chunksize.txt"))
                {
                    string data1 = File.ReadAllText(Application.StartupPath + "//" + "chunksize.txt");
                    chunkSize = Convert.ToInt32(data1);
                }
                else
                {
                    chunkSize = 2000;
                    File.WriteAllText(Application.StartupPath + "//" + "chunksize.txt", "2000");
                }
            }
            catch
            {
                chunkSize = 2000;
            }
        }

         
        /// <summary>
        /// -1 is both the written default and the error fallback, so a file containing "-1" is
        /// indistinguishable from a failed read.
        /// </summary>
        public void Readimagesize()
        {
            try
            {
                if (File.Exists(Application.StartupPath + "//" + "imagesize.txt"))
                {
                    string data1 = File.ReadAllText(Application.StartupPath + "//" + "imagesize.txt");
                    imagesize = Convert.ToInt32(data1);
                }
                else
                {
                    imagesize = -1;
                    File.WriteAllText(Application.StartupPath + "//" + "imagesize.txt", "-1");
                }
            }
            catch
            {
                imagesize = -1;
            }
        }

         
        /// <summary>
        /// Readcolorr, Readcolorg and Readcolorb share one pattern: they parse an integer, default
        /// and fall back to 0, and do no clamping. A value such as 300 or -5 reaches the r, g or b
        /// field unchanged.
        /// </summary>
        public void Readcolorr()
        {
            try
            {
                if (File.Exists(Application.StartupPath + "//" + "colorr.txt"))
                {
                    string data1 = File.ReadAllText(Application.StartupPath + "//" + "colorr.txt");
                    r = Convert.ToInt32(data1);
                }
                else
                {
                    r = 0;
                    File.WriteAllText(Application.StartupPath + "//" + "colorr.txt", "0");
                }
            }
            catch
            {
                r = 0;
            }
        }

         
        public void Readcolorg()
        {
            try
            {
                if (File.Exists(Application.StartupPath + "//" + "colorg.txt"))
                {
                    string data1 = File.ReadAllText(Application.StartupPath + "//" + "colorg.txt");
                    g = Convert.ToInt32(data1);
                }
                else
                {
                    g = 0;
                    File.WriteAllText(Application.StartupPath + "//" + "colorg.txt", "0");
                }
            }
            catch
            {
                g = 0;
            }
        }

         
        public void Readcolorb()
        {
            try
            {
                if (File.Exists(Application.StartupPath + "//" + "colorb.txt"))
                {
                    string data1 = File.ReadAllText(Application.StartupPath + "//" + "colorb.txt");
                    b = Convert.ToInt32(data1);
                }
                else
                {
                    b = 0;
                    File.WriteAllText(Application.StartupPath + "//" + "colorb.txt", "0");
                }
            }
            catch
            {
                b = 0;
            }
        }

         
        /// <summary>
        /// Uses the same Convert.ToBoolean parsing as Readplayaudio. Only "true" in any letter case
        /// sets portrait; anything else ends as false, either directly or through the catch.
        /// </summary>
        public void ReadPortrait()
        {
            try
            {
                if (File.Exists(Application.StartupPath + "//" + "Portrait.txt"))
                {
                    string data1 = File.ReadAllText(Application.StartupPath + "//" + "Portrait.txt");
                    portrait = Convert.ToBoolean(data1);
                }
                else
                {
                    portrait = false;
                    File.WriteAllText(Application.StartupPath + "//" + "Portrait.txt", "false");
                }
            }
            catch
            {
                portrait = false;
            }
        }

         
        /// <summary>
        /// Missing, unparsable or unreadable content gives 10. Other values are taken as written,
        /// including 0 or negatives.
        /// </summary>
        public void Readdelayinmillisecond()
        {
            try
            {
                if (File.Exists(Application.StartupPath + "//" + "delayinms.txt"))
                {
                    string data1 = File.ReadAllText(Application.StartupPath + "//" + "delayinms.txt");
                    delayinmillisecond = Convert.ToInt32(data1);
                }
                else
                {
                    delayinmillisecond = 10;
                    File.WriteAllText(Application.StartupPath + "//" + "delayinms.txt", "10");
                }
            }
            catch
            {
                delayinmillisecond = 10;
            }
        }

         
        /// <summary>
        /// Loads chunk.txt line by line into chunk. If the file is missing, it writes the default
        /// array and uses that. A failure leaves chunk unchanged, because the catch is empty.
        /// </summary>
        public void ReadChunk()
        {
            try
            {
                if (File.Exists(Application.StartupPath + "//" + "chunk.txt"))
                {
                    chunk = File.ReadAllLines(Application.StartupPath + "//" + "chunk.txt");
                }
                else
                {
                    // The default has six entries that alternate between a short code and a
                    // comma-separated list. Each element is written on its own line, so the file
                    // reads back as the same six lines, as long as no element contains a line
                    // break.
                    chunk = new string[] { "E", "Electricity Bill,Air Freight Invoice", "FF", "Bangles (Jewellery), Mangalsutra,Gold Jewellery Appraisal,Gold Jewellery Bill,Gold Jewellery Business,Gold Jewellery Care,Gold Jewellery Hindi,Gold Jewellery Invoice,Gold Jewellery Northern Star,Gold Jewellery Online Store,Gold Jewellery for Women,Gold Jewellery, Diamond Ring,Metadata of a picture showing wrist with lots of gold bangles and a wristwatch on the arm,Necklaces", "FP", "Jewellery View,Diamond jewellery,Metadata of a picture showing 3 men wearing jewellery walking through a square" };
                    File.WriteAllLines(Application.StartupPath + "//" + "chunk.txt", chunk);
                }
            }
            catch
            {

            }
        }

         
        /// <summary>
        /// The five MQTT Read methods, and ReadWelcomeText and ReadCompanyName, read the file as-is
        /// with no default file and no trimming. A failure keeps the previous value of the field.
        /// </summary>
        public void Readmqtttopic()
        {
            try
            {
                // Any trailing newline in mqtttopic.txt becomes part of the topic string.
                mqtttopic = File.ReadAllText(Application.StartupPath + "//" + "mqtttopic.txt");
            }
            catch
            {
            }
        }
         
        public void Readmqttpassword()
        {
            try
            {
                mqttpassword = File.ReadAllText(Application.StartupPath + "//" + "mqttpassword.txt");
            }
            catch
            {
            }
        }

         
        public void Readmqttusername()
        {
            try
            {
                mqttusername = File.ReadAllText(Application.StartupPath + "//" + "mqttusername.txt");
            }
            catch
            {
            }
        }
         
        /// <summary>
        /// The port is stored as raw text, so converting it to a number must allow for surrounding
        /// whitespace or a trailing newline.
        /// </summary>
        public void Readmqttport()
        {
            try
            {
                mqttport = File.ReadAllText(Application.StartupPath + "//" + "mqttport.txt");
            }
            catch
            {
            }
        }

         
        public void Readmqttdomain()
        {

            try
            {
                mqttdomain = File.ReadAllText(Application.StartupPath + "//" + "mqttdomain.txt");
            }
            catch
            {
            }
        }

         
        public void ReadWelcomeText()
        {
            try
            {
                // Untrimmed, so line breaks inside welcometext.txt are kept in welcomeText.
                welcomeText = File.ReadAllText(Application.StartupPath + "//" + "welcometext.txt");
            }
            catch
            {
            }
        }


         
        public void ReadCompanyName()
        {
            try
            {
                // Stays null if companyname.txt has never been read successfully.
                companyName = File.ReadAllText(Application.StartupPath + "//" + "companyname.txt");
            }
            catch
            {
            }
        }
        #endregion

        #region CONSTANTS
        /// <summary>
        /// These values follow the Win32 window-message and GetWindow command numbering. Because
        /// they are declared as long, they need an explicit cast wherever an int is expected.
        /// </summary>
        public const long WM_GETTEXT = 0x0D;
        public const long WM_GETTEXTLENGTH = 0x0E;
        public const long GW_ENABLEDPOPUP = 6;
        public const long BM_CLICK = 0x00F5;
        public const long GW_CHILD = 5;
        public const long GW_HWNDNEXT = 2;
        #endregion
        #region GlOBAL_VARIABLE

        /// <summary>
        /// Starts false and is not set by any of the Read methods.
        /// </summary>
        public bool isRegisteredUser = false;

        public string GNo = "";
        public string SNo = "";
        public string ConStr = "";
        public string AppPath = "";
        public string ObjPortNumber = "";

        /// <summary>
        /// WebReq, Response, st and sr start null.
        /// </summary>
        public WebRequest WebReq;
        public HttpWebResponse Response;

        public Stream st;
        public StreamReader sr;

        public string respmsg = "";

        public int reqcounter = 0;

        public string reqlog = "";

        public int TimerCnt = 0;
        public int AttemptCnt = 0;

        public string PORT_FILE = "";
        public string GRAMMER_FILE = "";
        public string FAILGRAMMER_FILE = "";
        public string IP_FILE = "";

        public string StrGrammarSuc = "";
        public string StrGrammarFail = "";
        public bool FlagTataRechOnGoing = false;
        public bool FlagVideoconRechOnGoing = false;
        public bool FlagTATADocomoRechOnGoing = false;
        public bool FlagTataRefOnGoing = false;
        public bool FlagVideoconRefOnGoing = false;
        public bool FlagTATADocomoRefOnGoing = false;
        public bool FlagElementFound = false;
        #endregion

        #region ENCR./DECR. VARIABLES

        /// <summary>
        /// All encryption members start null, so each must be assigned before any encrypt or
        /// decrypt call, or that call fails with a null reference.
        /// </summary>
        public byte[] KEY_128 = null;
        public byte[] IV_128 = null;

        public RijndaelManaged symmetricKey = null;
        public UTF8Encoding enc = null;
        public ICryptoTransform encryptor = null;
        public ICryptoTransform decryptor = null;
        #endregion
        #region GW2K_VARIABLE

        public string TATADocomoUser;
        public string TATADocomoPassword;
        public bool TATADocomoRetryLogin = false;
        public string ObjLoginUrl;
        public bool isMobileDomain = false;
        public bool TATADocomoRetriedLogin = false;
        #endregion

        public bool ObjIpSecurity = false;
        public bool ObjTokenSecurity = false;
        /// <summary>
        /// Created empty at construction, so code can add to it or iterate it without a null check.
        /// </summary>
        public List<string> ipList = new List<string>();
        public string objToken = "";

        /// <summary>
        /// These private grammar path and text fields are never assigned by the Read methods and
        /// start null.
        /// </summary>
        private string SuccessGrammar_FILE;
        private string FailGrammar_FILE;
        private string BlockGrammar_FILE;
        private string UsedGrammar_FILE;
        private string SuccessGrammar;
        private string FailGrammar;
        private string BlockGrammar;
        private string UsedGrammar;

        public object lockLog = new object();
        public object lockCloud = new object();
        public object lockSpeech = new object();
        public string successgrammar;
        public string failgrammar;
        public string pendinggrammar;

        /// <summary>
        /// Default tag names are kept in mutable public fields, so the names can be replaced at
        /// runtime without changing code.
        /// </summary>
        public string txidTagCall = "txid";
        public string susTagCall = "txsts";
        public string msgTagCall = "msg";
        public string simTagCall = "SIM";
        public string statusTagCall = "status";
        public string failTagCall = "FAILED";

        public string urlCall = "";
        public string responseTypeCall = "";

        public object lockReq = new object();
        public object TeleUser = new object();
        public object insertlock = new object();
        public object usedlock = new object();

        /// <summary>
        /// Both counters start at 0 and are long, so they can grow well past int range.
        /// </summary>
        public long pagecounnter1 = 0;
        public long pagecounnter2 = 0;

    }
}
