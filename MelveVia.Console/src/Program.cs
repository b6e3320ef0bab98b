/*
 * Starts a single-instance Windows Forms application. A named mutex decides whether this process
 * is the first one. The first instance fixes its working directory, registers an
 * unhandled-exception reporter, parses its command-line options, sets the gRPC DNS resolver and
 * runs SecondaryServicesForm until it closes. A later instance calls ShowThis and exits.
 */
using MelveVia.Grpc.Common.Utils;
using System;

internal static class Program
{
    /// <summary>
    /// Created with initiallyOwned true, so the thread that creates the named mutex also owns it;
    /// if another process already holds it, this flag grants nothing.
    /// </summary>
    private static readonly System.Threading.Mutex singleInstanceMutex = new System.Threading.Mutex(true, StringResolver.GetString(232539542));
    [System.STAThreadAttribute()]
    private static void Main(string[] arguments)
    {
        // A zero timeout means the check never blocks: a second process gets false at once and
        // takes the else branch.
        if ((singleInstanceMutex.WaitOne(System.TimeSpan.Zero, true) == true))
        {
            // Relative file paths then resolve against the executable's folder, however the
            // program was launched.
            System.Environment.CurrentDirectory = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            System.AppDomain.CurrentDomain.UnhandledException += new System.UnhandledExceptionEventHandler(OnUnhandledException);
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            MigratorCommandLineOptions cmdArgs = new MigratorCommandLineOptions();
            cmdArgs.ParseArgs(arguments);
            // Runs before the form is constructed, so the resolver setting is in place before any
            // form code runs.
            GrpcEnvironmentHelper.SetDnsResolver();
            System.Windows.Forms.Application.Run(new SecondaryServicesForm(cmdArgs));
            // Reached only after Application.Run returns, that is, after the main form has closed.
            singleInstanceMutex.ReleaseMutex();
        }
        else
        {
            MelveVia.Migrate.Common.UI.ApplicationExtensions.ShowThis();
        }
    }
    private static void OnUnhandledException(object sender, System.UnhandledExceptionEventArgs e)
    {
        // A message box is shown only when the runtime reports the exception as non-terminating;
        // terminating exceptions produce no dialog.
        if (e.IsTerminating != true)
        {
            System.Windows.Forms.MessageBox.Show(System.String.Format(StringResolver.GetString(232539515), e.ExceptionObject), MelveVia.Migrate.Common.VersionHelper.GetCloudMigratorVersionName() + StringResolver.GetString(232539482));
        }
        return;
    }
}
