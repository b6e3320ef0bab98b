/*
 * Wraps calls to the primary migration service so that each waits for a bounded time and reports
 * its outcome as a ServiceCallResult instead of throwing. Each getter passes through Call, which
 * records the method name in a shared list while the request runs. A second request for the same
 * method during that time returns InProgress at once without calling the service.
 * RequestToGetResult blocks on the returned task until the timeout; completion maps to Success
 * with the value, while a timeout or an exception maps to Failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Migration.Google;
using NLog;

namespace MelveVia.Migrate.Migration.MigrationProcess.Service
{
   public class SafeServiceCaller : ISafeServiceCaller
   {
      /// <summary>
      /// Upper bound in milliseconds for every wait; the timeout arguments below can only shorten
      /// it.
      /// </summary>
      private readonly int _maxTimeout;
      /// <summary>
      /// Names of methods with a call under way, guarded by RunningGetRequestsLock, a static lock
      /// that all instances share.
      /// </summary>
      private readonly List<string> _runningGetRequests = new List<string>();

      public SafeServiceCaller(int maxTimeout)
      {
         _maxTimeout = maxTimeout;
      }

      private static readonly Logger Logger = LogManager.GetLogger(nameof(SafeServiceCaller));
      private static readonly object RunningGetRequestsLock = new object();

      public ServiceCallResult<MigrationStateInfo> GetMigrationStateInfo(IPrimaryMigrationServiceClient service, string applicationName)
      {
         return Call(nameof(GetMigrationStateInfo), () => RequestToGetResult(service.GetMigrationProcessStateInfo(applicationName), _maxTimeout));
      }

      public ServiceCallResult<MigrationStateInfoExtended> GetMigrationStateInfoExtended(IPrimaryMigrationServiceClient service, string applicationName)
      {
         return Call(nameof(GetMigrationStateInfoExtended), () => RequestToGetResult(service.GetMigrationProcessStateInfoExtended(applicationName), _maxTimeout));
      }

      public ServiceCallResult<MigrationProcessState> GetMigrationState(IPrimaryMigrationServiceClient service, string applicationName)
      {
         return Call(nameof(GetMigrationState), () => RequestToGetResult(service.GetMigrationProcessState(applicationName), _maxTimeout));
      }

      public ServiceCallResult<List<ActiveSecondaryServiceData>> GetConnectedServers(IPrimaryMigrationServiceClient service, int timeout = 60000)
      {
         // Math.Min caps the caller's timeout: with the default of 60000 and a _maxTimeout of
         // 30000, the wait is 30000 ms.
         return Call(nameof(GetConnectedServers), () => RequestToGetResult(service.GetConnectedServers(), Math.Min(timeout, _maxTimeout)));
      }

      /// <summary>
      /// The service is available when it lists its connected servers within the timeout.
      /// </summary>
      public bool CheckIsMigrationServiceAvailable(IPrimaryMigrationServiceClient service, int timeout = 60000)
      {
         // Bypasses Call's in-progress bookkeeping, so it still queries the service while a
         // GetConnectedServers call is pending.
         return RequestToGetResult(service.GetConnectedServers(), Math.Min(timeout, _maxTimeout)).State == ServiceCallState.Success;
      }

      /// <summary>
      /// Allows one call per method name at a time. A concurrent call for the same name gets
      /// InProgress with Value left at its default, and the name is cleared once method returns.
      /// </summary>
      private ServiceCallResult<T> Call<T>(string methodName, Func<ServiceCallResult<T>> method)
      {
         ServiceCallResult<T> callResult;

         if (IsRequestInProgress(methodName))
         {
            callResult = new ServiceCallResult<T>()
            {
               State = ServiceCallState.InProgress
            };
         }
         else
         {
            AddToRunningRequests(methodName);

            callResult = method.Invoke();

            RemoveFromRunningRequests(methodName);
         }
         return callResult;
      }
      private static ServiceCallResult<T> RequestToGetResult<T>(System.Threading.Tasks.Task<T> streamTask, int timeout)
      {
         var result = new ServiceCallResult<T>();
         try
         {
            // Wait returns false on timeout. A faulted task makes Wait throw, and the catch maps
            // that to Failed. Value keeps its default whenever State is Failed.
            if (streamTask.Wait(timeout))
            {
               result.State = ServiceCallState.Success;
               result.Value = streamTask.Result;
            }
            else
            {
               result.State = ServiceCallState.Failed;
               Logger.Warn("The Client callback methods hasn't returned in timetout time");
            }
         }
         catch (Exception ex)
         {
            Logger.Error(ex);
            result.State = ServiceCallState.Failed;
         }

         return result;
      }
      private void AddToRunningRequests(string methodName)
      {
         lock (RunningGetRequestsLock)
         {
            // The Contains check keeps a name from being listed twice, so a single Remove clears
            // it.
            if (!_runningGetRequests.Contains(methodName))
            {
               _runningGetRequests.Add(methodName);
            }
         }
      }
      private bool IsRequestInProgress(string methodName)
      {
         lock (RunningGetRequestsLock)
         {
            return _runningGetRequests.Contains(methodName);
         }
      }
      private void RemoveFromRunningRequests(string method)
      {
         lock (RunningGetRequestsLock)
         {
            _runningGetRequests.Remove(method);
         }
      }
   }
   /// <summary>
   /// Value carries data only when State is Success; for InProgress and Failed it stays at the
   /// default of T.
   /// </summary>
   public class ServiceCallResult<T>
   {
      public ServiceCallState State { get; set; }
      public T Value { get; set; }
   }
}
