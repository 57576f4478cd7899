using System;
using System.Reflection;
using System.Windows;

namespace SoldaNex
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        System.Threading.Mutex m_Mutex;
        public App()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (System.Diagnostics.Debugger.IsAttached)
                return;

            Exception ex = (Exception)e.ExceptionObject;
            var exBuilder = new System.Text.StringBuilder();
            exBuilder.AppendLine("Ex Target: " + ex.TargetSite);
            exBuilder.AppendLine("Ex Message: " + ex.Message);
            exBuilder.AppendLine("Ex Source: " + ex.Source);
            string exBriefString = exBuilder.ToString();
            string exInBriefString = null;
            if (ex.InnerException != null)
            {
                exBuilder.Clear();
                exBuilder.AppendLine("InnerEx Target: " + ex.InnerException.TargetSite);
                exBuilder.AppendLine("InnerEx Message: " + ex.InnerException.Message);
                exBuilder.AppendLine("InnerEx Source: " + ex.InnerException.Source);
                exInBriefString = exBuilder.ToString();
            }
            string exCallStackString = ex.StackTrace;

            ReportLogGeneration.RecordStatusData();
            ReportLogGeneration.WriteData(null, DateTime.Now, null, exBriefString, exInBriefString, exCallStackString);
        }
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            if (System.Diagnostics.Debugger.IsAttached)
                return;

            var exBuilder = new System.Text.StringBuilder();
            exBuilder.AppendLine("Ex Target: " + e.Exception.TargetSite);
            exBuilder.AppendLine("Ex Message: " + e.Exception.Message);
            exBuilder.AppendLine("Ex Source: " + e.Exception.Source);
            string exBriefString = exBuilder.ToString();
            string exInBriefString = null;
            if (e.Exception.InnerException != null)
            {
                exBuilder.Clear();
                exBuilder.AppendLine("InnerEx Target: " + e.Exception.InnerException.TargetSite);
                exBuilder.AppendLine("InnerEx Message: " + e.Exception.InnerException.Message);
                exBuilder.AppendLine("InnerEx Source: " + e.Exception.InnerException.Source);
                exInBriefString = exBuilder.ToString();
            }
            string exCallStackString = e.Exception.StackTrace;

            ReportLogGeneration.RecordStatusData();
            ReportLogGeneration.WriteData(null, DateTime.Now, null, exBriefString, exInBriefString, exCallStackString);
        }

        #region IDisposable Members

        private void Dispose(bool disposing)
        {
            if (disposing && m_Mutex != null)
            {
                m_Mutex.ReleaseMutex();
                m_Mutex.Close();
                m_Mutex = null;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        #endregion

        protected override void OnStartup(StartupEventArgs e)
        {
            var assembly = Assembly.GetExecutingAssembly();
            string name = string.Format(System.Globalization.CultureInfo.InvariantCulture, @"Local\{{{0}}}{{{1}}}", assembly.GetType().GUID, assembly.GetName().Name);
            m_Mutex = new System.Threading.Mutex(true, name, out bool createdNew);
            if (!createdNew)
            {
                m_Mutex = null;
                Application.Current.Shutdown();
                return;
            }
            base.OnStartup(e);
        }
        protected override void OnExit(ExitEventArgs e)
        {
            this.Dispose();
            base.OnExit(e);
        }


        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "8.0.8.0")]
        public static void Main() {
            SplashScreen splash = new SplashScreen("resources/vendor%20logo%202018%20med.png");
            splash.Show(true);
            SoldaNex.App app = new SoldaNex.App();
            app.InitializeComponent();
            app.Run();
        }
        }
}
