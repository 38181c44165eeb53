/*
 * Keeps two sets of symbol strings, a flat ordered list and a keyed map, stored in a JSON file in
 * streaming assets and in the data cache under one key. Get returns the cached instance if there
 * is one. Otherwise it reads the file and builds an instance from it, or, when the read fails,
 * creates an empty instance and saves it. An instance read from the file is not put in the cache
 * until something on it calls Save. The add, remove and set methods end in Save, which rewrites
 * both the cache entry and the file from ToJSON. Init and ToJSON use the same two keys, so a saved
 * file reads back to the same state.
 */
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Tools.Unity;
using RSG;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AlreNor.Services.DevTools
{
	public class SymbolsManager : JSONBasedClass
	{
		#region Members

		private const string CACHE_KEY = "SYMBOLS";
		private const string FILE_PATH = "symbols.json";
		/// <summary>
		/// Order of insertion is kept. AffectIndependentSymbol refuses duplicates, but Init copies
		/// the array exactly as stored.
		/// </summary>
		private readonly List<string> _independentSymbols;
		/// <summary>
		/// Maps a caller-chosen key to one symbol. SetDependentSymbol overwrites the value when the
		/// key already exists.
		/// </summary>
		private readonly Dictionary<string, string> _dependentSymbols;

		#endregion

		#region Constructors

		public SymbolsManager()
		{
			_independentSymbols = new List<string> ();
			_dependentSymbols = new Dictionary<string, string> ();
		}

		/// <summary>
		/// Chains to the parameterless constructor so both collections exist before Init fills
		/// them.
		/// </summary>
		public SymbolsManager( JSONObject json ) : this()
		{
			Init( json );
		}

		#endregion

		#region Static methods

		/// <summary>
		/// Resolves synchronously on a cache hit. On a miss the promise resolves after the file
		/// read. A failed read is turned into a fresh empty instance rather than a rejection.
		/// </summary>
		public static IPromise<SymbolsManager> Get()
		{
			SymbolsManager instance = DataCache.GetOne<SymbolsManager> ( CACHE_KEY );
			if ( instance != null )
			{
				return Promise<SymbolsManager>.Resolved ( instance );
			}
			return StreamingAssets.GetObject ( FILE_PATH )
				.Then ( delegate ( JSONObject json ) {
					return Promise<SymbolsManager>.Resolved ( new SymbolsManager ( json.AsObject ) );
				} )
				.Catch ( delegate ( System.Exception error ) {
					// The empty instance is saved at once, which caches it and writes an empty
					// file, so the next Get hits the cache.
					instance = new SymbolsManager ();
					instance.Save ();
					return Promise<SymbolsManager>.Resolved ( instance );
				} );
		}

		#endregion

		#region JSON methods

		public override void Init( JSONObject json )
		{
			// A missing key gives null here, and the matching collection is then left as it was
			// rather than cleared.
			JSONArray jsonIndependentSymbols = json[ "independentSymbols" ] != null ? json[ "independentSymbols" ].AsArray : null;
			JSONObject jsonDependentSymbols = json[ "dependentSymbols" ] != null ? json[ "dependentSymbols" ].AsObject : null;

			if ( jsonIndependentSymbols != null )
			{
				_independentSymbols.Clear ();
				foreach ( JSONNode node in jsonIndependentSymbols )
				{
					_independentSymbols.Add ( node.AsString );
				}
			}
			if ( jsonDependentSymbols != null )
			{
				_dependentSymbols.Clear ();
				foreach ( string key in jsonDependentSymbols.Keys )
				{
					_dependentSymbols.Add ( key, ( string )jsonDependentSymbols[ key ] );
				}
			}
		}

		public override JSONObject ToJSON()
		{
			JSONArray jsonIndependentSymbols = new JSONArray ();
			JSONObject jsonDependentSymbols = new JSONObject ();

			foreach ( string symbol in _independentSymbols ) jsonIndependentSymbols.Add ( symbol );
			foreach ( KeyValuePair<string, string> pair in _dependentSymbols ) jsonDependentSymbols[ pair.Key ] = pair.Value;

			return new JSONObject
			{
				{ "independentSymbols", jsonIndependentSymbols },
				{ "dependentSymbols", jsonDependentSymbols }
			};		
		}

		#endregion

		public void Save()
		{
			// Caching comes first, so a Get after any save returns this same instance without
			// touching the file.
			DataCache.CacheOne ( CACHE_KEY, this );
			StreamingAssets.SaveObject ( FILE_PATH, ToJSON () );

			List<string> aggregateSymbols = new List<string> ();
			if ( _independentSymbols.Count > 0 ) aggregateSymbols.Add ( _independentSymbols.Aggregate ( ( a, b ) => a + ";" + b ) );
			if ( _dependentSymbols.Values.Count > 0 ) aggregateSymbols.Add ( _dependentSymbols.Values.Aggregate ( ( a, b ) => a + ";" + b ) );

			string aggregateAllSymbols = aggregateSymbols.Count > 0 ? aggregateSymbols.Aggregate ( ( a, b ) => a + ";" + b ) : string.Empty;
		}

		public void AddIndependentSymbol( string symbol )
		{ 
			AffectIndependentSymbol ( symbol, true );
			Save ();
		}

		public void RemoveIndependentSymbol( string symbol )
		{
			AffectIndependentSymbol ( symbol, false );
			Save ();
		}

		public void AddIndependentSymbols( IEnumerable<string> symbols  )
		{
			// If the input repeats a symbol, ToDictionary throws before any symbol is changed or
			// saved.
			AffectIndependentSymbols ( symbols.ToDictionary ( ( symbol ) => symbol, ( symbol ) => true ) );
		}

		public void RemoveIndependentSymbols( IEnumerable<string> symbols )
		{
			AffectIndependentSymbols ( symbols.ToDictionary ( ( symbol ) => symbol, ( symbol ) => false ) );
		}

		/// <summary>
		/// Adds only when the symbol is absent and removes only when it is present, so repeating a
		/// call with the same flag changes nothing.
		/// </summary>
		public void AffectIndependentSymbol( string symbol, bool isActive )
		{
			// This step does not save; its callers do, the batch method once after the loop.
			if ( isActive && !_independentSymbols.Contains ( symbol ) )
			{
				_independentSymbols.Add ( symbol );
			}
			if ( !isActive && _independentSymbols.Contains ( symbol ) )
			{
				_independentSymbols.Remove ( symbol );
			}
		}

		/// <summary>
		/// Applies the entries in the dictionary's enumeration order, then saves once for the whole
		/// batch.
		/// </summary>
		public void AffectIndependentSymbols( Dictionary<string, bool> symbols )
		{
			foreach( KeyValuePair<string, bool> pair in symbols )
			{
				AffectIndependentSymbol ( pair.Key, pair.Value );
			}
			Save ();
		}

		public bool ContainsIndependentSymbol( string symbol )
		{
			return _independentSymbols.Contains ( symbol );
		}

		public void SetDependentSymbol( string key, string symbol )
		{
			// A null or empty symbol means removal, so this method never stores an empty value.
			// The removal path saves too, so this call saves twice.
			if ( string.IsNullOrEmpty ( symbol ) ) RemoveDependentSymbol ( key );
			else _dependentSymbols[ key ] = symbol;
			Save ();
		}

		public void RemoveDependentSymbol( string key )
		{
			// Removing a key that is not there does nothing, yet the save still runs.
			_dependentSymbols.Remove ( key );
			Save ();
		}

		public string GetDependentSymbol( string key )
		{
			// An unknown key gives an empty string, the same result as a removed key.
			return _dependentSymbols.ContainsKey ( key ) ? _dependentSymbols[ key ] : string.Empty;
		}
	}
}
