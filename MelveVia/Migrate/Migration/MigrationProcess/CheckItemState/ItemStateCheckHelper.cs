/*
 * Runs a pre-migration check of one import item against the Google target. A mailbox user or
 * calendar resource is looked up and created when allowed. The outcome is written as status text
 * on the item's statistics and as the item's PreMigrationStepFail flag. CheckItemsState is the
 * public entry and dispatches on ObjectType to the user, resource or other-type path. Lookup and
 * create calls on the shared check service go through one lock, so concurrent callers of one
 * helper never make them at the same time.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Google;
using NLog;
using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.MigrationProcess.CheckItemState
{
	public class ItemStateCheckHelper
	{
		private static readonly Logger m_logger = LogManager.GetLogger(nameof (ItemStateCheckHelper));
		private ItemStateCheckConfiguration m_configuration;
		private IItemStateCheckService m_state;
		private IStatisticsManager m_statisticsManager;
		/// <summary>
		/// Guards each existence lookup and create call on m_state; CheckCommonUserCheckStates and
		/// CheckServices are called outside it.
		/// </summary>
		private readonly Object m_lock = new Object();

		public ItemStateCheckHelper(ItemStateCheckConfiguration configuration, IItemStateCheckService itemStateCheckService, 
			IStatisticsManager statisticsManager)
		{
			ThrowIf.Argument.IsNull(configuration, nameof (configuration));
			ThrowIf.Argument.IsNull(itemStateCheckService, nameof (itemStateCheckService));
			ThrowIf.Argument.IsNull(statisticsManager, nameof (statisticsManager));
			m_configuration = configuration;
			m_state = itemStateCheckService;
			m_statisticsManager = statisticsManager;
		}

		public void CheckItemsState(UserConfiguration item)
		{
			// Nothing is checked, and PreMigrationStepFail is left as it was, unless
			// CheckItemsOnly or CheckItemsExist is set and SystemAddressBook is not.
			if (!CheckIsNeeded())
			{
				return;
			}
			// Cleared before dispatch so a failure flag from an earlier check does not carry over;
			// only a failing path sets it back to true.
			item.PreMigrationStepFail = false;
			switch (item.ObjectType)
			{
				case UserType.Mailbox:
					CheckUserState(item);
					break;
				case UserType.Calendar:
					CheckCalendarResourceState(item);
					break;
				default:
					// Any ObjectType other than Mailbox or Calendar lands here.
					CheckOtherItemTypeState(item);
					break;
			}
		}

		private bool CheckIsNeeded() => 
			(m_configuration.CheckItemsOnly || m_configuration.CheckItemsExist) && 
			!m_configuration.SystemAddressBook;

		private bool PlatformImportIn(params MigrationPlatformImport[] platforms)
		{
			// The array is viewed as a span so MemoryExtensions.Contains can compare each entry
			// with the configured import platform.
			return ((ReadOnlySpan<MigrationPlatformImport>) platforms).Contains(m_configuration.MigrationPlatformImport);
		}

		private bool IsUserMigrationInGoogle()
		{
			return PlatformImportIn(MigrationPlatformImport.Google, MigrationPlatformImport.GoogleDrive);
		}

		private void CheckUserState(UserConfiguration userConfiguration)
		{
			if (!IsUserMigrationInGoogle())
			{
				return;
			}
			m_logger.Info("> GetGoogleUserState: " + userConfiguration.ImportName);
			Core.IItemStatistics itemStatistics = m_statisticsManager.GetItemStatistics(m_configuration.Configuration, userConfiguration.ImportName);
			// A missing importer is recorded as a failure even when the run is stopped, because
			// the Stopped test comes only after this branch.
			if (!m_state.HasImporter)
			{
				ManageMissingImporter(itemStatistics, userConfiguration);
			}
			else
			{
				if (m_configuration.Stopped)
				{
					// A stopped run returns with status and flag unchanged.
					return;
				}
				try
				{
					bool userCreated = false;
					bool userExists = false;
					itemStatistics.UpdateStatus("ChkStatus1");
					string email = GoogleAddressUtil.GetEmail(userConfiguration, this.m_configuration.Configuration, Direction.Import);
					// InvalidCredentials throws out of CheckUserEmail into the catch below, so its
					// status is then replaced by GetUserEx_BadCredentials.
					userExists = CheckUserEmail(email, itemStatistics);
					// Creation is tried only when the lookup did not report Exists; userCreated then
					// records that the account was created here, which drives the "Act" versus
					// "Exs" status text.
					if (!userExists)
						userExists = userCreated = TryCreateUser(email, itemStatistics, userConfiguration);

					// Reached when the lookup did not report Exists and creation was disabled.
					if (!userExists)
					{
						itemStatistics.UpdateStatus("NoUsr_NoCrt", MigrationState.Fail);
						userConfiguration.PreMigrationStepFail = true;
					}
					else
						FinalizeUserStateCheck(itemStatistics, userConfiguration, userCreated);
				}
				catch (Exception ex)
				{
					HandleUserCheckException(ex, userConfiguration, itemStatistics);
				}
			}
		}

		private void ManageMissingImporter(Core.IItemStatistics itemStatistics, UserConfiguration importUser)
		{
			itemStatistics.UpdateStatus("No Importer Admin", MigrationState.Fail);
			importUser.PreMigrationStepFail = true;
		}

		private bool CheckUserEmail(string userEmail, Core.IItemStatistics itemStatistics)
		{
			bool userExists = false;
			UserCheckState userState = UserCheckState.NotExists;
			lock (m_lock)
				userState = m_state.UserExists(userEmail);
			// Exists is the only state that yields true; the listed error states are recorded by
			// the service, and any unlisted state falls through to false, so the caller may still
			// try to create the user.
			switch (userState)
			{
				case UserCheckState.Exists:
					userExists = true;
					break;
				case UserCheckState.NotExists:
				case UserCheckState.TaskAuthenticationError:
				case UserCheckState.InsufficientScopeError:
				case UserCheckState.GroupError:
					m_state.CheckCommonUserCheckStates(itemStatistics, userEmail, userState);
					break;
				case UserCheckState.InvalidCredentials:
					itemStatistics.UpdateStatus("BadCredentials", MigrationState.Fail);
					throw new Exception("BadCredentials");
			}
			return userExists;
		}

		private bool TryCreateUser(string userEmail, Core.IItemStatistics itemStatistics, 
			UserConfiguration importUser)
		{
			// With CreateUsers off this returns false without touching status, leaving the caller
			// to record NoUsr_NoCrt.
			if (m_configuration.CreateUsers)
			{
				lock (m_lock)
					m_state.CreateUser(userEmail, importUser.GivenName, importUser.FamilyName, 
						importUser.Password);
				// Reached only if CreateUser returns normally; an exception goes to the caller's
				// catch.
				itemStatistics.UpdateStatus("Usr_Created");
				return true;
			}
			m_logger.Debug("Avoiding import process for user: " + importUser.ImportName + 
				" due to missing configuration (CreateMissingUsers = false)");
			return false;
		}

		private void FinalizeUserStateCheck(Core.IItemStatistics itemStatistics, UserConfiguration importUser, bool userCreated)
		{
			// Outside check-only mode no final status is written, so the last status stays
			// ChkStatus1 or Usr_Created.
			if (m_configuration.CheckItemsOnly)
			{
				List<string> serviceErrors;
				List<string> serviceExceptions;
				// When service checking is off, the && skips CheckServices and the item is
				// reported as SrvOK.
				if (m_configuration.CheckServicesEnabled && !m_state.CheckServices(importUser, 
					out serviceErrors, out serviceExceptions))
				{
					// Example: a created user with errors a and b and no exceptions gives
					// UsrAct_ServErrs[a, b] ServExceps[].
					itemStatistics.UpdateStatus($"{(userCreated ? "UsrAct" : "UsrExs")}_" + $"ServErrs[{String.Join(", ", serviceErrors)}] " + $"ServExceps[{String.Join(", ", serviceExceptions)}]", MigrationState.Fail);
				}
				else
					itemStatistics.UpdateStatus(String.Format("Usr{0}_SrvOK", userCreated ? "Act" : "Exs"), MigrationState.Success);
			}
		}

		private void HandleUserCheckException(Exception ex, UserConfiguration importUser, 
			Core.IItemStatistics itemStatistics)
		{
			string msg = ex.Message;
			// Only one level of inner exception is unwrapped; its message replaces the outer one
			// in the status.
			if (ex.InnerException != null)
				msg = ex.InnerException.Message;
			importUser.PreMigrationStepFail = true;
			m_logger.Trace(ex, "GetGoogleUserState Error");
			itemStatistics.UpdateStatus("GetUserEx_" + msg, MigrationState.Fail);
		}

		/// <summary>
		/// Matches only when the configured platform equals the default value of
		/// MigrationPlatformImport, the single element of a new one-length array.
		/// </summary>
		private bool IsResourceMigrationInGoogle() => 
			PlatformImportIn(new MigrationPlatformImport[1]);

		private void CheckCalendarResourceState(UserConfiguration resourceConfiguration)
		{
			if (!IsResourceMigrationInGoogle())
			{
				return;
			}
			m_logger.Info("GetGoogleCalendarResourceState " + resourceConfiguration.ImportName);
			Core.IItemStatistics itemStatistics = m_statisticsManager.GetItemStatistics(m_configuration.Configuration, 
				resourceConfiguration.ImportName);
			if (!m_state.HasResourceCreator)
			{
				ManageResourceMissingCreator(itemStatistics, resourceConfiguration);
			}
			else
			{
				if (m_configuration.Stopped)
				{
					return;
				}
				try
				{
					itemStatistics.UpdateStatus("ChkStatus1");
					bool resourceExists = GetResourceExists(resourceConfiguration);
					bool resourceCreated = false;
					// Creation is attempted only when CreateUsers is set;
					// TryCreateResourceIfNeeded returns true whenever CreateResource does not
					// throw.
					if (!resourceExists && m_configuration.CreateUsers)
						resourceExists = resourceCreated = TryCreateResourceIfNeeded(resourceConfiguration, itemStatistics);
					// ResNotFnd fails the item; in check-only mode a found or created resource
					// gets the same Usr…_SrvOK text used for users, otherwise ResFnd is written
					// without a state.
					if (!resourceExists)
					{
						itemStatistics.UpdateStatus("ResNotFnd", MigrationState.Fail);
						resourceConfiguration.PreMigrationStepFail = true;
					}
					else if (m_configuration.CheckItemsOnly)
						itemStatistics.UpdateStatus(String.Format("Usr{0}_SrvOK", resourceCreated ? "Act" : "Exs"), 
							MigrationState.Success);
					else
						itemStatistics.UpdateStatus("ResFnd");
				}
				catch (Exception ex)
				{
					HandleResourceCheckException(ex, resourceConfiguration, itemStatistics);
				}
			}
		}

		private void ManageResourceMissingCreator(Core.IItemStatistics itemStatistics, 
			UserConfiguration calendarResourceToMigrate)
		{
			itemStatistics.UpdateStatus("No Importer Admin", MigrationState.Fail);
			calendarResourceToMigrate.PreMigrationStepFail = true;
		}

		private bool GetResourceExists(UserConfiguration importResource)
		{
			// The lookup uses ImportName alone, under the same lock as user calls.
			lock (m_lock)
				return m_state.ResourceExists(importResource.ImportName);
		}

		private bool TryCreateResourceIfNeeded(UserConfiguration importResource, 
			Core.IItemStatistics itemStatistics)
		{
			lock (m_lock)
				m_state.CreateResource(importResource.ImportName, importResource.GivenName, importResource.FamilyName, 
					importResource.Password);
			itemStatistics.UpdateStatus("Usr_Created");
			return true;
		}

		/// <summary>
		/// Unlike the user handler, this one writes no log entry before setting the GetResourceEx_
		/// status.
		/// </summary>
		private void HandleResourceCheckException(Exception ex, UserConfiguration importResource, 
			Core.IItemStatistics itemStatistics)
		{
			string msg = ex.Message;
			if (ex.InnerException != null)
				msg = ex.InnerException.Message;
			importResource.PreMigrationStepFail = true;
			itemStatistics.UpdateStatus("GetResourceEx_" + msg, MigrationState.Fail);
		}
		
		private void CheckOtherItemTypeState(UserConfiguration configuration)
		{
			// Only check-only mode reports these items: the status is MigDatNotSup followed by the
			// ObjectType name and is marked Success, so such types do not fail the check.
			if (m_configuration.CheckItemsOnly)
			{
				Core.IItemStatistics itemStatistics = m_statisticsManager.GetItemStatistics(m_configuration.Configuration, 
					configuration.ImportName);
				itemStatistics.UpdateStatus("MigDatNotSup" + configuration.ObjectType.ToString(), MigrationState.Success);
			}
		}
	}
}
