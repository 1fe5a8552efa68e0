/*
 * Keeps OAuth values per session id in a two-level concurrent dictionary. The outer map is keyed
 * by sid and the inner map by one of five fixed names. Each Get and Save method forwards to
 * GetAsync or SetAsync with its name constant, and RemoveAllData drops a sid's whole inner map in
 * one step.
 */
using System.Collections.Concurrent;

namespace LordaLin.Imms.Client;

/// <summary>
/// Stores OAuth tokens in memory for the lifetime of the process.
/// This implementation does not provide persistence across process restarts.
/// </summary>
public sealed class InMemoryOAuthStorage : IOAuthSecureStorage
{
	private const string RefreshTokenKey = "refresh_token";
	private const string AccessTokenKey = "access_token";
	private const string IdTokenKey = "id_token";
	private const string ConfigurationKey = "configuration";
	private const string ProviderNameKey = "provider_name";

	/// <summary>
	/// Outer key is the sid and inner key one of the name constants above. Inner values may be null
	/// because SetAsync accepts string?.
	/// </summary>
	private readonly ConcurrentDictionary<string, ConcurrentDictionary<string, string?>> storage = new ConcurrentDictionary<string, ConcurrentDictionary<string, string?>>();

	/// <inheritdoc />
	public Task<string?> GetAccessTokenAsync(string sid)
		=> GetAsync(sid, AccessTokenKey);

	/// <inheritdoc />
	public Task<string?> GetRefreshTokenAsync(string sid)
		=> GetAsync(sid, RefreshTokenKey);

	/// <inheritdoc />
	public Task<string?> GetIdTokenAsync(string sid)
		=> GetAsync(sid, IdTokenKey);

	/// <inheritdoc />
	public Task<string?> GetConfigurationAsync(string sid)
		=> GetAsync(sid, ConfigurationKey);

	/// <inheritdoc />
	public Task<string?> GetProviderNameAsync(string sid)
		=> GetAsync(sid, ProviderNameKey);

	/// <inheritdoc />
	public Task SaveAccessTokenAsync(string sid, string value)
		=> SetAsync(sid, AccessTokenKey, value);

	/// <inheritdoc />
	public Task SaveRefreshTokenAsync(string sid, string value)
		=> SetAsync(sid, RefreshTokenKey, value);

	/// <inheritdoc />
	public Task SaveIdTokenAsync(string sid, string value)
		=> SetAsync(sid, IdTokenKey, value);

	/// <inheritdoc />
	public Task SaveConfigurationAsync(string sid, string value)
		=> SetAsync(sid, ConfigurationKey, value);

	/// <inheritdoc />
	public Task SaveProviderNameAsync(string sid, string value)
		=> SetAsync(sid, ProviderNameKey, value);

	/// <inheritdoc />
	public void RemoveAllData(string sid)
		=> this.storage.TryRemove(sid, out _);

	/// <summary>
	/// Yields null both when the sid is unknown and when that name was never saved for it. The
	/// returned task is already completed.
	/// </summary>
	private Task<string?> GetAsync(string sid, string name)
		=> Task.FromResult(
			this.storage.TryGetValue(sid, out var values) && values.TryGetValue(name, out var value)
				? value
				: null);

	private Task SetAsync(string sid, string name, string? value)
	{
		// GetOrAdd creates the inner map on the first save for a sid. The indexer then overwrites
		// any earlier value under the same name.
		this.storage
			.GetOrAdd(sid, static _ => new ConcurrentDictionary<string, string?>())[name] = value;

		return Task.CompletedTask;
	}
}
