/*
 * Builds Google Tasks API clients for an impersonated user from service-account credentials, using
 * the base Google service's shared initializer.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Google;
using Google.Apis.Tasks.v1;

internal sealed class TasksServiceProvider : GoogleBaseService
{
	public TasksServiceProvider(Configuration configuration) : base(configuration)
	{
	}
	
	/// <summary>
	/// Static, so no provider instance is needed; the scope is fixed to Tasks.
	/// </summary>
	public static TasksService CreateTasksService(Configuration configuration, string serviceAccountId, string impEmail, string serviceAccountKey, bool converted)
	{
		return new TasksService(GoogleBaseService.GetInitializer(configuration, serviceAccountId, serviceAccountKey, impEmail, TasksService.Scope.Tasks, converted, true));
	}

}
