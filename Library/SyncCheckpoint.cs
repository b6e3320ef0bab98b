/*
 * Holds a token string and a timestamp behind plain getters and setters; the token is kept in
 * _hash.
 */
using System;

internal sealed class SyncCheckpoint
{
	private string _hash;

	private DateTime _modifiedDate;

	public string GetToken()
	{
		return _hash;
	}

	public void SetToken(string token)
	{
		_hash = token;
	}

	public DateTime GetTimestamp()
	{
		return _modifiedDate;
	}

	public void SetTimestamp(DateTime timestamp)
	{
		_modifiedDate = timestamp;
	}
}
