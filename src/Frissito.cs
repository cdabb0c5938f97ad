/*
 * Checks a server for a newer CAB package and installs it, driven by a small Windows Forms window.
 * After the form loads, timer1 fires once and calls preprocess, which sends the device MAC to the
 * server in a hello request. On an "OK" reply, process compares the date number stored in
 * datumFilePath with the server's value. If the server's value is larger, downloadFile streams the
 * CAB to temp.cab, copies it to \Application and to the temp folder, and launches the installer on
 * the temp copy; the stored date is rewritten only when downloadFile returns true.
 * RemoteCommunication's static disableErrorMessage flag suppresses message boxes in helloServer
 * and getSimpleRequestWithURL, and Frissito publishes itself through a static INSTANCE so
 * downloadFile can update the progress label.
 */
using System;
using System.Text;
using System.IO;
using AutoFrissito.Properties;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Net;
using System.Diagnostics;


namespace AutoFrissito
{
    /// <summary>
    /// Static HTTP helpers that build every GET request by appending query parameters to baseURL,
    /// then map failures to an empty string or false after an optional message box.
    /// </summary>
    class RemoteCommunication
    {
        
        /**
         *Fájl frissités Client részének logikája. Adatok lekérése szerverről ha van frissités akkor le van töltve 
         * a legujabb verzió és megtörténik a frissites.
         * **/

        public static bool disableErrorMessage=false;


        /**
         * Működéshez szükséges konstansok
         * **/
        protected static String baseURL = Environment.GetEnvironmentVariable("PDAUPDATE_URL") ?? "http://app3.updates.example/pdaupdate/pdaupdate.php?";
        /// <summary>
        /// Used both as the fajl query parameter sent to the server and as the local file name
        /// under \Application and the temp path.
        /// </summary>
        protected static String filename = "DalnolioOnlinePDAInstall.CAB";
        /// <summary>
        /// Computed once when the type initializes; it is an empty string if GetAdaptersInfo fails,
        /// and that value is still sent in the hello and getFileDate requests.
        /// </summary>
        public static String mac = GetMacAddress();



        /**
         * Mac lekérdezése
         * **/
        [DllImport("iphlpapi.dll", SetLastError = true)]
        public static extern int GetAdaptersInfo(byte[] info, ref uint size);

        /// <summary>
        /// GetAdaptersInfo is called twice: first with a null buffer so it writes the required size
        /// into len, then with a buffer of that size. The code reads a length from fixed offset 400
        /// and then that many bytes from offset 404. For example, bytes 00 1A 2B become "00-1A-2B"
        /// and then "00:1A:2B". Any nonzero result returns "".
        /// </summary>
        public static string GetMacAddress()
        {
            UInt32 len = 0;
            // The return value of this size query is ignored; only the updated len matters.
            GetAdaptersInfo(null, ref len);
            byte[] buffer = new byte[len];
            int res = GetAdaptersInfo(buffer, ref len);
            // Zero means the adapter data was written successfully.
            if (res == 0)
            {
                //Mivel itt egy byte tömb, karakterenként kell végig járni, szinten magát az ip címet.
                int macLength = BitConverter.ToInt32(buffer, 400);
                string mac = BitConverter.ToString(buffer, 404, macLength);
                mac = mac.Replace("-", ":"); //Azért mert a szerver full hiba,ha a mac - os tagol, XML küldésben maid hiba lsz,ha : ok.
                return mac;
            }
            return "";
        }



        /**
         * Elérhetőség ellenőrzés
         * **/
        [Flags]
        enum ConnectionStates
        {
            Modem = 0x01,
            LAN = 0x02,
            Proxy = 0x04,
            RasInstalled = 0x10,
            Offline = 0x20,
            Configured = 0x40,
        }

        /// <summary>
        /// The out flags receive connection-state bits, but checkInternetConnection only uses the
        /// boolean result.
        /// </summary>
        [DllImport("wininet.dll", SetLastError = true)]
        private extern static bool InternetGetConnectedState(out int lpdwFlags, int dwReserved);

        /// <summary>
        /// Returns the boolean from InternetGetConnectedState. If the call throws, for example
        /// because the DLL is missing, it shows the exception message and returns false.
        /// </summary>
        public bool checkInternetConnection()
        {
            int flag;
            bool connected = false;
            try
            {                
                connected = InternetGetConnectedState(out flag, 0);                
            }
            catch (Exception ex )
            {
                MessageBox.Show(ex.Message);
            }
            return connected;
        }



        /**
         * 
         * Szerverhez kapcsolódás, hozakapcsolódás
         * **/
       

        public static bool helloServer()
        {
            // Success requires the body to equal "OK" exactly, compared case-sensitively with no
            // trimming. A failed request returns "", so it lands in the failure branch.
            try
            {
                String answer = getSimpleRequest("hello=" + mac);
                if (answer.Equals("OK")) { 
                    return true;
                }
                if (!disableErrorMessage)
                {
                    MessageBox.Show("A server nem elérhető, kérjük ellnőrizze a WIFI kapcsolatot. Server uzenet: " + answer);
                }
                // After any failure the flag goes back to false, so later errors show messages
                // again. On success the flag stays as the caller set it.
                disableErrorMessage = false;
                return false;
            }
            catch (Exception e)
            {
                if (!disableErrorMessage)
                {
                    MessageBox.Show("A server nem elérhető, kérjük ellnőrizze a WIFI kapcsolatot. Exception: " + e.Message);
                }
                disableErrorMessage = false;
                return false;
            }
        }



        /**
         * Egysegrequestes lekérdezés.
         * **/

        public static String getSimpleRequest(String urlParams){            
            // urlParams is appended verbatim, so the caller must supply parameters that are
            // already in query-string form.
            return RemoteCommunication.getSimpleRequestWithURL(RemoteCommunication.baseURL, urlParams);
        }

        /// <summary>
        /// Performs a GET and reads the whole body. Every exception from GetResponse or reading is
        /// swallowed and "" is returned, so an empty body and a failure look the same.
        /// WebRequest.Create sits outside the try, so a malformed URL throws to the caller, where
        /// helloServer and getServerFileDate catch it.
        /// </summary>
        public static String getSimpleRequestWithURL(String url, String urlParams)
        {

            WebRequest request = WebRequest.Create(url + urlParams);
            WebResponse response = null;
            StreamReader sr = null;
            String result = "";
            try
            {
                
                response = request.GetResponse();
                Stream s = response.GetResponseStream();
                sr = new StreamReader(s);
                result = sr.ReadToEnd();
            }
            catch (Exception e)
            {
                if (!disableErrorMessage)
                {
                    MessageBox.Show("Hiba történt a távoli elérés közben => " + e.Message);                   
                }                
            }
            finally
            {
                // sr is non-null only after GetResponse succeeded, so response is also set
                // whenever this branch runs.
                if (sr != null)
                {
                    sr.Close();
                    response.Close();
                }
                
            }
            return result;
        }


        /// <summary>
        /// Sends postData as a form-encoded POST body and returns the response text. On any
        /// exception, including a null postData, it always shows a message box regardless of
        /// disableErrorMessage and returns "".
        /// </summary>
        public static string SendRequest(string url, byte[] postData)
        {
            try
            {
                WebRequest request = WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = postData.Length;

                // The request stream must be closed before GetResponse so the body is fully sent;
                // ContentLength has to be set before the stream is opened.
                Stream stream = request.GetRequestStream();
                stream.Write(postData, 0, postData.Length);
                stream.Close();

                WebResponse response = request.GetResponse();
                stream = response.GetResponseStream();
                StreamReader reader = new StreamReader(stream);
                string text = reader.ReadToEnd();
                reader.Close();
                stream.Close();
                response.Close();

                return text;
            }
            catch (Exception e)
            {
                
                MessageBox.Show("Hiba a távoli elerés közben! => " + e.Message);
               
            }
            return "";
        }





        //##########################################################



      /**
       * Fájl dátum lekérése a szerverről, hogy kell e frissíteni
       * */
        public static string getServerFileDate()
        {
            try
            {
                // Any non-empty body is accepted as the date here. process later parses it with
                // Convert.ToInt32, so a non-numeric reply fails there, not here.
                String date = getSimpleRequest("getFileDate=" + mac + "&fajl=" + filename);
                if (date.Length > 0)
                {                    
                    return date;
                }
                // This message is shown unconditionally, even when disableErrorMessage is set.
                MessageBox.Show("A server nem elérhető, kérjük ellnőrizze a WIFI kapcsolatot. Server uzenet: " + date);                
                return "";
            }
            catch (Exception e)
            {
                MessageBox.Show("A server nem elérhető, kérjük ellnőrizze a WIFI kapcsolatot. Exception: " + e.Message);               
                return "";
            }           
        }






        /**
         * A lekérdezett fájl letöltése és onnantól saját logikára bizzuk a dolgot, hogy 
         * ha ez nem sikerül akkor ne is frissitse a régi verzió kell hogy megmaradjon.
         * 
         *
         * */
        public static bool downloadFile()
        {
            // Runs in three phases: open the response, write temp.cab, then copy and install. Each
            // phase catches its own exceptions, shows a message and returns false, which keeps
            // process from updating the stored date.
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            try
            {
                request  = (HttpWebRequest) WebRequest.Create(RemoteCommunication.baseURL + "getFajl=true&fajl=" + RemoteCommunication.filename);
                // Timeout is in milliseconds, so 100000 allows 100 seconds for the response.
                request.Timeout = 100000;
                request.AllowWriteStreamBuffering = true;            
                response = (HttpWebResponse)request.GetResponse();
                
                
            }
            catch (Exception e)
            {
                if (response != null)
                {
                    response.Close();
                }
                MessageBox.Show("Hiba a lekérdezés létrehozása közben! => " + e.Message);               
                return false;
            }


            // The old temp file must go because FileMode.CreateNew below throws an IOException if
            // the file already exists.
            if (System.IO.File.Exists("temp.cab"))
            {
                System.IO.File.Delete("temp.cab");
            }

            
            
            try
            {
                using (System.IO.Stream input = response.GetResponseStream())
                {

                    byte[] buffer = new byte[4096]; //memóriateknikális értelemben is eleg jobbnak.
                    int readBytes;
                    using (System.IO.FileStream output = new System.IO.FileStream("temp.cab", System.IO.FileMode.CreateNew))
                    {
                        // Copies in 4096-byte chunks until Read returns 0 at the end of the
                        // response stream.
                        while ((readBytes = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            output.Write(buffer, 0, readBytes);
                        }
                        output.Close();
                    }

                    input.Close();
                    
                }
                response.Close();
            }
            catch (Exception e)
            {

                if (response != null)
                {
                    response.Close();
                }
                MessageBox.Show("Hiba az ideiglenes fájl irása közben! => " + e.Message);               
                return false;
            }


            try
            {
                if (System.IO.File.Exists("\\Application\\"+ RemoteCommunication.filename))
                {          
                    System.IO.File.Delete("\\Application\\" + RemoteCommunication.filename);
                }
                // Two copies are made: the one under \Application persists, and the installer is
                // run from the temp-path copy.
                System.IO.File.Copy("temp.cab", "\\Application\\" + RemoteCommunication.filename, true);
                System.IO.File.Copy("temp.cab", System.IO.Path.GetTempPath() + "\\" + RemoteCommunication.filename, true);
                System.IO.File.Delete("temp.cab");


            /**
             * 
             * Frissités végrehajtása !!!
             * 
             * */
                ProcessStartInfo startInfo = new ProcessStartInfo();

                // wceload installs CAB packages on the device; the arguments ask it to run without
                // prompts or UI.
                startInfo.FileName = "\\windows\\wceload.exe";

                startInfo.UseShellExecute = true;
                startInfo.Arguments = "/noaskdest /noui /silent " + System.IO.Path.GetTempPath() + "\\" + RemoteCommunication.filename;
                // getINSTANCE() returns the form stored in Form1_Load, so the form must already be
                // loaded. Process.Start returns without waiting, so the success message appears as
                // soon as the installer is launched.
                Frissito.getINSTANCE().writeProgressLabel("Frissités kész");
                Process.Start(startInfo);  

                MessageBox.Show("Sikeres frissites");

                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show("Hiba az új fájl írása közben fájl irása közben! => " + e.Message);
                MessageBox.Show(e.StackTrace);
                return false;
            }                      
        }

    }




    /// <summary>
    /// A plain holder for an error code and error message as two string properties.
    /// </summary>
    class RemoteErrorModel
    {
        private string _ERROR;

        public string ERROR
        {
            get { return _ERROR; }
            set { _ERROR = value; }
        }

        private string _ERROR_MSG;

        public string ERROR_MSG
        {
            get { return _ERROR_MSG; }
            set { _ERROR_MSG = value; }
        }       
    }
    






    /// <summary>
    /// Store-ban használt beolvasó frissitése
    /// A program elindul, lekéri a szervertől a fájl dátumát, és ha újabb, letölti a .CAB-t
    /// temp néven, majd a két helyre elmentve telepíti.
    /// </summary>
    public class Frissito : System.Windows.Forms.Form
    {
        /// <summary>
        /// label1 shows progress text set by writeProgressLabel; label2 shows the fixed version
        /// text.
        /// </summary>
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Timer timer1;

        /// <summary>
        /// Creates a .lnk shortcut file pointing at the target command line; it returns false on
        /// failure.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool SHCreateShortcut(string shortcut, string target);

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Besides layout, this enables timer1 with a 1000 ms interval, so the update run starts
        /// about a second after the message loop begins.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(0, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(224, 80);            
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(0, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(169, 20);
            this.label2.Text = "Ver.: 2020.07.01.14.00.APP3";
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // Frissito
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.ControlBox = false;
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "Frissito";
            this.Text = "Frissités";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Nothing is added to components here, so it stays null and Dispose skips it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;


        /// <summary>
        /// Holds the last installed server date as text on its first line; it is compared
        /// numerically in process.
        /// </summary>
        private string datumFilePath = "\\Application\\frissitesidatum.bin";
        /// <summary>
        /// Lets preprocess offer the retry dialog only once per run.
        /// </summary>
        private bool first = true;


        /// <summary>
        /// Creates the desktop shortcut if it is missing. If creation fails, it shows an error and
        /// closes the form.
        /// </summary>
        public Frissito()
        {
            InitializeComponent();


            /**
             *Shortcut ellenőrzés kitrakás
             **/
            if (!System.IO.File.Exists("\\Windows\\Desktop\\OnlinePDAFrissito.lnk"))
            {
                // The target string carries its own quotes around the executable path.
                if (!SHCreateShortcut("\\Windows\\Desktop\\OnlinePDAFrissito.lnk", "\"Program Files\\PDAFrissito\\AutoFrissito.exe\""))
                {
                    MessageBox.Show("Hiba! Nem sikerült az icont az asztalra létrehozni!");
                    this.Close();
                }
            }
        }


        /// <summary>
        /// Called from process and from downloadFile; both run inside the timer tick on the UI
        /// thread.
        /// </summary>
        public void writeProgressLabel(String label)
        {
            label1.Text = label;
        }

        //Singleton verzióhoz egy singletot vezetem be, hogy mindig változtasson a progress bar-on.
        private static Frissito INSTANCE = null;
        /// <summary>
        /// Returns null until Form1_Load has run.
        /// </summary>
        public static Frissito getINSTANCE()
        {
            return INSTANCE;
        }



        /// <summary>
        /// Stores INSTANCE first, since downloadFile dereferences getINSTANCE() without a null
        /// check.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            //Setting Instance
            INSTANCE = this;

            // Example: with a working area 240 wide, GUIBORDER is 230, both labels become 222 wide
            // at x=4, and the form becomes 220 wide.
            int GUIBORDER = Screen.PrimaryScreen.WorkingArea.Width - 10;
            //fönő label
            label1.Width = GUIBORDER-8;
            label1.Location = new System.Drawing.Point(4, label1.Location.Y);

            label2.Width= GUIBORDER - 8;
            label2.Location = new System.Drawing.Point(4, label2.Location.Y);

            this.Size = new Size(GUIBORDER-10, Screen.PrimaryScreen.WorkingArea.Height - 10);
            this.Location = new System.Drawing.Point(0, 0);
        }

        /// <summary>
        /// Sets disableErrorMessage so helloServer's own boxes stay silent and these dialogs are
        /// shown instead. On the first failure, answering Yes recurses once; because first is now
        /// false, a second failure shows an error and closes. Flag is set again at each entry
        /// because helloServer clears it after a failure.
        /// </summary>
        private void preprocess()
        {
            RemoteCommunication.disableErrorMessage = true;
            if (RemoteCommunication.helloServer())
            {
                this.process();
            }
            else
            {
                if (first)
                {
                    first = false;
                    DialogResult result = MessageBox.Show("Nincs internet elérhetőség! Szeretnéd újra megprobálni?", "Figyelmeztetés", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    if (result == DialogResult.Yes)
                    {
                        preprocess();
                    }
                    else
                    {
                        this.Close();
                    }
                }
                else
                {
                    MessageBox.Show("Hiba! Vagy nincs internet, kérem probálja meg újra");
                    this.Close();
                }
            }
        }

        private void process()
        {            
            writeProgressLabel("Dátumok ellenőrzése");
            //Elsősorban elkérjük a szerverel, hogy kell e egyaltalán frissiteni.
            //Először leellenőrizzük hogy van e már a fájl, ha nincs akkor is csinálunk neki egyet.            
            String datum = "1"; //Üres dátumfájlnál is frissíteni kell.
            // A missing date file is created containing "1", so any server date above 1 triggers
            // an update.
            if (!System.IO.File.Exists(datumFilePath))
            {
                // FileMode.Truncate requires an existing file, which is why the file is created
                // and closed first.
                System.IO.File.Create(datumFilePath).Close();
                //Itt mindenképpen frissíteni kell.
                StreamWriter output = new StreamWriter(new FileStream(datumFilePath, FileMode.Truncate), System.Text.Encoding.UTF8);
                output.Write("1");
                datum = "1";
                output.Close();
            }
            else
            {
                // Only the first line is read. An empty file keeps datum at "1".
                using (StreamReader input = System.IO.File.OpenText(datumFilePath))
                {
                    string str;
                    if ((str = input.ReadLine()) != null)
                    {
                        datum = str;
                    }
                    input.Close();
                }
            }


            String fileDate = RemoteCommunication.getServerFileDate();
            // An empty result means failure; getServerFileDate has already shown the message.
            if (fileDate.Length == 0)
            {
                //A hibát a getServerFileDate már kiírta.
                this.Close();
                return;
            }
            // Example: a stored "20200701" against a server "20200815" starts an update.
            // Non-numeric or out-of-range text throws here, and this method does not catch it.
            if (Convert.ToInt32(datum) < Convert.ToInt32(fileDate))
            {
                writeProgressLabel("Frissités kezdődik");
                bool downloadFailed = false;
                try
                {
                    // Anything that escapes downloadFile's own handlers is shown here and also
                    // counts as a failed download.
                    downloadFailed = !RemoteCommunication.downloadFile();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    MessageBox.Show(ex.StackTrace);
                    downloadFailed = true;
                }
                if (!downloadFailed)
                {
                    //Fájldátum tároló fájl létrehozása
                    System.IO.File.Delete(datumFilePath);
                    // Writes the server's date string exactly as received, so the next run
                    // compares against it.
                    StreamWriter output = new StreamWriter(new FileStream(datumFilePath, FileMode.CreateNew), System.Text.Encoding.UTF8);                    
                    output.Write(fileDate);                   
                    output.Close();
                }
            }
            else
            {
                MessageBox.Show("Nincs frissités");
            }
            // Closing the only form ends Application.Run on every path that reaches this point.
            this.Close();
        }



        private void Frissito_Activated(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The timer is disabled first so the update runs once. MessageBox pumps messages, so a
        /// still-enabled timer could tick again during the dialogs.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            preprocess();
        }
    }
}
