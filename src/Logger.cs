/*
 * Wraps a log4net logger in one lazily created instance that prefixes each line with the calling
 * method and source line and, while encryption is on, replaces the line with RSA ciphertext from
 * RSAEncrytor. Construction sets the LogFileExtension global property, then loads AldeNo.xml from
 * the assembly directory, so the configured file ends in .log or .logx, and finally deletes files
 * older than ten days beside each file appender. Configure flips the static encryption flag and,
 * if an instance already exists, repeats the property and config steps. Info, Debug and both Error
 * overloads all format through GetMessage.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using log4net.Util;
using log4net.Config;
using log4net.Repository.Hierarchy;
using log4net.Appender;

namespace AldeNo
{
    public partial class Logger
    {
        /// <summary>
        /// Compared with the value passed to Init; when they are equal, Debug writes nothing.
        /// </summary>
        private const int Live = 4;
        private static Logger _Instance = null;
        private static readonly object _InstanceLock = new object();
        private const string NormalLogFileExtension = ".log";
        private const string EncryptionLogFileExtension = ".logx";

        private readonly ILog _Log;

        // 기본값은 true, 암호화 사용
        private static bool _UseEncryption = true;
        public static bool UseEncryption
        {
            get { return _UseEncryption; }
            private set { _UseEncryption = value; }
        }

        private int _ServiceNetwork = 0;
        /// <summary>
        /// Last text Debug wrote, so only back-to-back repeats are dropped: Debug("a"), Debug("a"),
        /// Debug("b"), Debug("a") writes a, b, a.
        /// </summary>
        private string _SavedMessage = null;

        static Logger()
        {
            UseEncryption = true;
        }

        public static void Configure(bool useEncryption)
        {
            UseEncryption = useEncryption;

            // 이미 만든 로거가 있으면 파일 확장자를 다시 정하고 Config 를 다시 읽음
            if (_Instance != null)
            {
                GlobalContext.Properties["LogFileExtension"] = _Instance.GetLogFileExtension();
                // The property only takes effect when the config is loaded, so the config is read
                // again after the extension changes.
                XmlConfigurator.Configure(new FileInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "AldeNo.xml")));
            }
        }

        public Logger()
        {
            string binpath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (string.IsNullOrEmpty(binpath))
            {
                // Fails before any config or clean-up runs if the assembly's directory cannot be
                // found.
                throw new ArgumentNullException();
            }

            // The log4net logger is named after this class, not the caller; the caller's name is
            // put into the message text by GetMessage instead.
            this._Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            // 파일이름 정하기 위해 Config 보다 위에 있어야 함
            GlobalContext.Properties["LogFileExtension"] = GetLogFileExtension();

            XmlConfigurator.Configure(new FileInfo(Path.Combine(binpath, "AldeNo.xml")));

            // 오래된 로그 삭제
            CleanUp(DateTime.Now.AddDays(-10));
        }

        public static Logger Instance
        {
            get
            {
                // The instance is created on first access and cached, so the config and clean-up
                // run once, even when several threads ask for it at the same time.
                lock (_InstanceLock)
                {
                    return _Instance ??= new Logger();
                }
            }
        }

        public void Info(string message)
        {
            string msgstr = GetMessage(message);

            this._Log.Info(msgstr);
        }

        public void Debug(string message)
        {
            if (this._ServiceNetwork == Live || this._SavedMessage == message)
            {
                return;
            }

            this._SavedMessage = message;

            string msgstr = GetMessage(message);
            this._Log.Debug(msgstr);
        }

        public void Error(string message)
        {
            string msgstr = GetMessage(message);
            this._Log.Error(msgstr);
        }

        public void Error(Exception ex)
        {
            string msgstr = GetMessage(ex.Message + "\n" + ex.ToString());
            this._Log.Error(msgstr);
        }

        private static string GetMessage(string message)
        {
            // Skip count 2 steps past GetMessage and the public Info, Debug or Error method to
            // reach the code that called the logger.
            StackFrame stackFrame = new StackFrame(2, true);
            MethodBase targetMethod = stackFrame.GetMethod();
            string className = string.Empty;
            if (targetMethod != null)
            {
                if (targetMethod.ReflectedType == null)
                {
                    className = targetMethod.ToString();
                }
                else
                {
                    // Gives names such as "StockList.Adjust"; without a reflected type the
                    // method's own string form is used.
                    className = targetMethod.ReflectedType.Name + "." + targetMethod.Name;
                }
            }
            // StackFrame returns 0 here when no line information is available for that frame.
            int lineNumber = stackFrame.GetFileLineNumber();

            // [StockList.Adjust                      ][59  ] message test message test 
            string normalmsg = string.Format("[{0,-40}][{1,-4}] {2}", className, lineNumber, message);

            // This is checked on every call. Configure also changes the file extension of a built
            // instance, so plain lines go to a .log file.
            if (!UseEncryption)
                return normalmsg;

            // 암호화 옵션이 true일 때,
            // RSA + BASE64로 암호화
            return RSAEncrytor.Instance.EncryptMessage(normalmsg);
        }

        public void Init(int serviceNetwork)
        {
            this._ServiceNetwork = serviceNetwork;
        }

        /// <summary>
        /// Deletes the old files of each file appender that log4net was configured with.
        /// </summary>
        public void CleanUp(DateTime date)
        {
            foreach (FileAppender appender in this._Log.Logger.Repository.GetAppenders().OfType<FileAppender>())
            {
                // The appender's file name without extension becomes the prefix, so
                // logs/AldeNo.logx keeps directory "logs" and matches files starting with
                // "AldeNo".
                CleanUp(Path.GetDirectoryName(appender.File), Path.GetFileNameWithoutExtension(appender.File), date);
            }
        }

        public void CleanUp(string logDirectory, string logPrefix, DateTime date)
        {
            // Both arguments are required; a null or empty value throws instead of scanning the
            // wrong place.
            if (string.IsNullOrEmpty(logDirectory))
            {
                throw new ArgumentException("logDirectory is missing");
            }

            if (string.IsNullOrEmpty(logPrefix))
            {
                throw new ArgumentException("logPrefix is missing");
            }

            DirectoryInfo logdi = new DirectoryInfo(logDirectory);
            // A missing directory means there is nothing to delete, so it simply returns.
            if (!logdi.Exists)
            {
                return;
            }

            // The comparison is strict, so a file written exactly at the cutoff is kept; an
            // exception from Delete stops the loop and reaches the caller, including the
            // constructor.
            var deleteFiles = from file in logdi.GetFiles(logPrefix + "*.*")
                              where file.LastWriteTime < date
                              select file;

            foreach (var file in deleteFiles)
            {
                file.Delete();
            }
        }

        /// <summary>
        /// Reads the flag at call time, so the result follows the latest Configure call.
        /// </summary>
        private string GetLogFileExtension()
        {
            if (!UseEncryption)
            {
                return Logger.NormalLogFileExtension;
            }

            return Logger.EncryptionLogFileExtension;
        }
    }
}
