using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace FTSWTool
{
    static class Program
    {
        private static readonly string className = @"Program";

        /// <summary>
        /// アプリケーションのメインエントリポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            string myMethod = String.Format(@"({0}:{1})", className, MethodBase.GetCurrentMethod().Name);

            string exeDirPath = Application.StartupPath;
            // Marker files are checked in this order and each found file overwrites the level, so
            // TraceDbg.txt beats TraceErr.txt, which beats TraceInfo.txt. With none present,
            // nothing is traced.
            DebugLevel debugLevel = DebugLevel.NotTrace;
            if(File.Exists(Path.Combine(exeDirPath, "TraceInfo.txt")))
            {
                debugLevel = DebugLevel.Info;
            }
            if(File.Exists(Path.Combine(exeDirPath, "TraceErr.txt")))
            {
                debugLevel = DebugLevel.Error;
            }
            if(File.Exists(Path.Combine(exeDirPath, "TraceDbg.txt")))
            {
                debugLevel = DebugLevel.Debug;
            }
            DebugLog.Initialize(debugLevel);

            DebugLog.TraceInfo(String.Format(@"{0} Launch FTSWTool", myMethod));

            // 設定ファイルから設定読込
            bool ret = Settings.GetInstance().LoadSettings();
            // A missing file is only logged; the field defaults stay in effect.
            if(!ret)
            {
                DebugLog.TraceErr(String.Format(@"{0} Failed to load settings", myMethod));
            }
            // 設定された値を言語IDにセットする
            Localize.SetLanguageId(Settings.GetInstance().language);
            // 言語IDで決定されたものを設定変数にセットする
            Settings.GetInstance().language = Localize.GetInstance().languageId;

            // すでにツールが起動していたら起動しない
            if(Utility.AlreadyLaunchedFTSWTool())
            {
                DebugLog.TraceErr(String.Format(@"{0} Already launched FTSWTool", myMethod));
            }
            else
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new MainForm());

                // 設定をファイルに保存
                ret = Settings.GetInstance().SaveSettings();
                if(!ret)
                {
                    DebugLog.TraceErr(String.Format(@"{0} Failed to save settings", myMethod));
                }
            }

            DebugLog.TraceInfo(String.Format(@"{0} Terminate FTSWTool", myMethod));
        }
    }
}
