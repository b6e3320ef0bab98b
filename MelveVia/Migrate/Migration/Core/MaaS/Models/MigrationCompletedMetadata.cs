/*
 * Holds the settable details of a finished migration and turns them into JSON with Newtonsoft.
 * Every property reads and writes its own private field, with no checks, so unset values keep
 * their type defaults. State, failure reason and job type are written as enum names rather than
 * numbers.
 */
using System;
using MelveVia.Migrate.Migration.Core.MaaS.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MelveVia.Migrate.Migration.Core.MaaS.Models;

public class MigrationCompletedMetadata : IMigrationCompletedMetadata
{
	private string _id;
	private MigrationState _state;
	private string _stateDetails;
	private MigrationFailureReason _failureReason;
	private MigrationJobType _jobType;
	private DateTime _completedOnDateTimeUtc;
	private MetadataStatisticsDetails _details;
	/// <summary>
	/// Tuple element names differ between this field and the property, but assignment matches by
	/// position, so Topic pairs with topicName.
	/// </summary>
	private (string Topic, string SubscriptionId) _pubSubTopicSettings;
	private bool _isTeamDrive;
	private string _contactSyncToken;

	#region Constructors
	public MigrationCompletedMetadata()
	{

	}
	#endregion
	#region IMigrationCompletedTask

	public string Id { get => _id; set => _id = value; }

	/// <summary>
	/// The JSON carries the member name, so renaming an enum member changes the output.
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))]
	public MigrationState State { get => _state; set => _state = value; }
	public string StateDetails { get => _stateDetails; set => _stateDetails = value; }

	[JsonConverter(typeof(StringEnumConverter))]
	public MigrationFailureReason FailureReason { get => _failureReason; set => _failureReason = value; }

	[JsonConverter(typeof(StringEnumConverter))]
	public MigrationJobType JobType { get => _jobType; set => _jobType = value; }
	public DateTime CompletedOnDateTimeUtc { get => _completedOnDateTimeUtc; set => _completedOnDateTimeUtc = value; }
	public MetadataStatisticsDetails Details { get => _details; set => _details = value; }
	/// <summary>
	/// Newtonsoft writes a value tuple as Item1 and Item2, so these element names never reach the
	/// JSON.
	/// </summary>
	public (string topicName, string defaultPublisherServiceEmail) PubSubTopicSettings { get => _pubSubTopicSettings; set => _pubSubTopicSettings = value; }
	public bool IsTeamDrive { get => _isTeamDrive; set => _isTeamDrive = value; }
	public string ContactSyncToken { get => _contactSyncToken; set => _contactSyncToken = value; }
	#endregion


	/// <inheritdoc />
	public string ToJson()
	{
		// Uses default serializer settings, so every public property is written, nulls included.
		return JsonConvert.SerializeObject(this);
	}
}
