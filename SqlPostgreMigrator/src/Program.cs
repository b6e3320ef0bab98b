/*
 * Runs a database migration from command-line arguments while a console spinner animates. Main
 * starts the spinner, runs the migration synchronously, then cancels and awaits the spinner. Any
 * exception is logged and rethrown.
 */
using ObbeNo.SqlPostgreMigrator.Services;
using System;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using System.Runtime.CompilerServices;
#pragma warning disable 0219

internal sealed class Program
{
    private static NLog.Logger _logger = LogManager.GetLogger(Strings.LoggerName());

    private static async Task Main(string[] args)
    {
        try
        {
            using (var cancellationSource = new CancellationTokenSource())
            {
                var progressTask = ShowProgressAsync(cancellationSource.Token);
                // The spinner keeps drawing during this blocking call, since its delay
                // continuations resume on other threads.
                Migrate(args);
                cancellationSource.Cancel();
                // The loop checks the token only between 200 ms delays, so this await can take up
                // to one more delay.
                await progressTask;
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
            throw;
        }
    }

    private static async Task ShowProgressAsync(CancellationToken cancellationToken)
    {
        var spinner = new char[] { '|', '/', '-', '\\' };
        var index = 0;

        while (!cancellationToken.IsCancellationRequested)
        {
            // The backspace moves the cursor back, so the next character overwrites this one in
            // place.
            Console.Write(spinner[index] + "\b");
            index = (index + 1) % spinner.Length;
            await Task.Delay(200);
        }
    }

    private static void Migrate(string[] args)
    {
        // The switches are read only at positions 0 and 2, and their values at positions 1 and 3.
        if (args.Length == 0 || args.Length < 4)
            throw new ArgumentNullException(Strings.MissingArguments());

        var source = string.Empty;
        var target = string.Empty;

        if (args[0] == Strings.SourceSwitch())
            source = args[1];

        if (args[2] == Strings.TargetSwitch())
            target = args[3];

        // A switch that does not match leaves its value empty, which fails here or in the next
        // check.
        if (string.IsNullOrWhiteSpace(source))
            throw new ArgumentNullException(Strings.MissingSource());

        if (string.IsNullOrWhiteSpace(target))
            throw new ArgumentNullException(Strings.MissingTarget());

        var migrateService = new DataMigrateService(source, target);
        migrateService.MigrateMainDatabase();
        migrateService.MigrateSecondaryDatabases();
    }
}

#pragma warning restore 0162
#pragma warning restore 0219
