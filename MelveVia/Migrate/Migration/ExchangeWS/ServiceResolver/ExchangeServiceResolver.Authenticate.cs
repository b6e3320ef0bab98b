namespace MelveVia.Migrate.Migration.ExchangeWS.ServiceResolver
{
	public partial class ExchangeServiceResolver
	{
		/// <summary>
		/// Resolves and signs in the source mailbox's service and wraps it with the export
		/// settings (timeout, retries, longest wait).
		/// </summary>
		public ExchangeService AuthenticateUser(ExchangeServiceResolverArgs args)
		{
			var service = ResolveService(args);
			return new ExchangeService(new ExchangeServiceConfiguration
			{
				Service = service,
				Timeout = _configuration.ExchangeWsTimeoutExport,
				UserEmail = args.UserEmail,
				UserId = args.UserId,
				RetryCount = _configuration.ExchangeWsRetryCountExport,
				MaxWait = _configuration.ExchangeWsMaxWaitTimeExport,
				Export = true
			}, _configuration);
		}
	}
}
