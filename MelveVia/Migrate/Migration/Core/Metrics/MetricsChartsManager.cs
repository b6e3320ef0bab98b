/*
 * Renders the CPU metrics stored for one identity and parallel migration type as a standalone HTML
 * page that draws a Google Charts line chart. GenerateChart counts the stored rows to decide how
 * many consecutive samples to merge into each chart point, then streams the rows through an
 * AverageMetricsPoint and writes the page in pieces, flushing a shared StringBuilder to the file
 * as it goes. The file lands in a Charts folder under the application folder and is named after
 * the identity, the type and the UTC time. Any failure after the argument checks is logged and
 * swallowed, so chart generation never interrupts the caller.
 */
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.Interfaces;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace MelveVia.Migrate.Migration.Core.Metrics
{
	public static partial class MetricsChartsManager
	{
		private static readonly Logger _logger = LogManager.GetLogger(nameof(MetricsChartsManager));

		public static void GenerateChart(IDbAccessCreator dbAccessCreator, Configuration configuration, string identity, ParallelMigrationType parallelMigrationType)
		{
			ThrowIf.Argument.IsNull(dbAccessCreator, nameof(dbAccessCreator));
			ThrowIf.Argument.IsNull(configuration, nameof(configuration));
			ThrowIf.Argument.IsEmpty(identity, nameof(identity));
			try
			{
				var dbAccess = dbAccessCreator.Create(configuration, typeof(MetricsEntity), configuration.ApplicationName);
				StringBuilder header;
				var sqlParams = new Dictionary<string, object?>
				{
					{ nameof(MetricsEntity.Identity), identity },
					{ nameof(MetricsEntity.ParallelMigrationType), parallelMigrationType.ToString() }
				};
				// The Charts folder is created on first use, and CreateDirectory also creates any
				// missing parent folders.
				var chartFolderPath = Path.Combine(configuration.StorageContext.GetApplicationFolder(configuration.ApplicationName), "Charts");
				if (!Directory.Exists(chartFolderPath))
				{
					Directory.CreateDirectory(chartFolderPath);
				}
				// The UTC timestamp in the name, down to seconds, keeps charts from different runs
				// apart.
				var chartName = $"{identity}_{parallelMigrationType}_{DateTime.UtcNow:yyyyMMdd_HHmmss}.html";
				configuration.LogTrace($"Deleting {identity}_{parallelMigrationType} metric values.");
				var countResult = dbAccess.ExecuteCustomQuery("SELECT COUNT(*) FROM METRICS", sqlParams);
				long count = (long)countResult.FirstOrDefault().Value;
				// This value keeps the chart near 100 points. Up to 100 rows, each row becomes its
				// own point, while 340 rows give Math.Round(3.4) = 3 rows per point, about 113
				// points. Math.Round uses banker's rounding, so 250 rows give 2, not 3.
				int pointToSkip = 1;
				if (count <= 0)
				{
					_logger.Trace("No point to generate chart from");
				}
				else if (count > 100)
				{
					pointToSkip = (int)Math.Round(count / 100.0, 0);
				}
				var metrics = dbAccess.GetObjectsDeferred<MetricsEntity>(sqlParams);
				using (var file = new StreamWriter(Path.Combine(chartFolderPath, chartName)))
				{
					header = new StringBuilder("<!doctype html>");
					header.AppendLine();
					header.AppendLine("<html>");
					header.AppendLine("<head>");
					header.AppendLine($"<title>Metrics for '{identity}' ({parallelMigrationType})</title>");
					header.AppendLine($"<meta charset='UTF-8'>");
					header.AppendLine("<script src='https://www.gstatic.com/charts/loader.js'></script>");
					header.AppendLine("<script type='text/javascript'>");
					header.AppendLine("google.charts.load('current', {'packages':['corechart']});");
					header.AppendLine("google.charts.setOnLoadCallback(drawChart);");
					file.Write(header.ToString());
					header.Clear();
					// Start chart drawing
					int i = 0;
					header.AppendLine();
					header.AppendLine("function drawChart() {");
					header.Append("var data = google.visualization.arrayToDataTable([['Time', 'Process CPU', 'Machine CPU'],");
					file.Write(header.ToString());
					header.Clear();

					//We'll need it to calculate averages
					var averageMetricsPoint = new AverageMetricsPoint();
					// Rows are read lazily. Each one joins the running average, and once the
					// average holds pointToSkip samples, a row of time, process CPU and machine
					// CPU is appended and the average is reset.
					foreach (var metric in metrics)
					{
						averageMetricsPoint.AddPoint(Math.Round(metric.ProcessCpuUsage, 2), Math.Round(metric.MachineCpuUsage, 2), metric.TimestampUtc);
						if (averageMetricsPoint.PointsCounter == pointToSkip)
						{
							header.Append($"['{averageMetricsPoint.AverageDateTime.ToString("HH:mm:ss")}', {Math.Round(averageMetricsPoint.AverageProcessCpuUsage, 2)}, {Math.Round(averageMetricsPoint.AverageMachineCpuUsage, 2)}],");
							averageMetricsPoint.Reset();
						}
						// The buffer is written to the file at every hundredth row, starting with
						// the first, so the StringBuilder holds at most about a hundred chart
						// rows.
						if (i % 100 == 0)
						{
							file.Write(header.ToString());
							header.Clear();
						}
						i++;
					}
					// Leftover samples that did not fill a whole group still become a final point,
					// averaged over fewer samples.
					if (averageMetricsPoint.PointsCounter > 0)
					{
						header.Append($"['{averageMetricsPoint.AverageDateTime.ToString("HH:mm:ss")}', {Math.Round(averageMetricsPoint.AverageProcessCpuUsage, 2)}, {Math.Round(averageMetricsPoint.AverageMachineCpuUsage, 2)}],");
						averageMetricsPoint.Reset();
					}
					header.AppendLine("]);");
					file.Write(header.ToString());
					header.Clear();
					// The chart options and the draw call follow, then the div with id 'chart'
					// that drawChart draws into.
					header.AppendLine("var options = {");
					header.AppendLine($"'title': '{identity}, {parallelMigrationType} - Usage %',");
					header.AppendLine("'backgroundColor': '#FFFFFF',");
					header.AppendLine("'chartArea': { left: 150, width: 1440, height: '65%' },");
					header.AppendLine("curveType: 'default',");
					header.AppendLine("hAxis: { title: 'Time', slantedText: true, slantedTextAngle: 45 },");
					header.AppendLine("vAxis: { title: '% CPU Usage', viewWindowMode: 'maximized' }");
					header.AppendLine("};");
					header.AppendLine("var chart = new google.visualization.LineChart(document.getElementById('chart'));");
					header.AppendLine("chart.draw(data, options);");
					header.AppendLine("}");
					header.AppendLine("</script>");
					header.AppendLine("</head>");
					header.AppendLine("<body>");
					header.AppendLine("<div id=\"chart\" style=\"width: 100%; height: 100%;\"></div>");
					header.AppendLine("</body>");
					header.AppendLine("</html>");
					file.Write(header.ToString());
				}
			}
			catch (Exception e)
			{
				_logger.Error(e, "Error occurred while generating chart.");
			}
		}
	}
}
