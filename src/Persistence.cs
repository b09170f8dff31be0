/*
 * Saves and restores the game as one serialized byte blob, kept locally in PlayerPrefs as Base64
 * under several rotating keys and remotely through a cloud query object. LoadGame reads the first
 * usable local slot, then reloads from the cloud after each login change. AttemptReload decides
 * whether incoming data is applied, ignored or sent to a conflict dialog. LocalSave and CloudSave
 * record the last persisted metadata and whether each target may be written, and AllowCloud and
 * DisallowCloud gate cloud writes. A per-install channel id marks which device line a save belongs
 * to, and running operations are counted so LateUpdate can animate a cloud icon.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class Persistence : MonoBehaviour {
	public const string ChannelIdKey = "ID_Chan";
	public const string GameSaveKey = "GAME_Save";
	/// <summary>
	/// Each writer is set to this version before serializing, and each reader starts from it before
	/// the header is read.
	/// </summary>
	public const int SerialVersion = 20;
	/// <summary>
	/// Number of local slots tried by TryLoadLocal and deleted by Clear; slot 0 uses GameSaveKey
	/// itself.
	/// </summary>
	public const int SaveKeeps = 4;

	/// <summary>
	/// Both intervals are compared in Update against active play time since the last persist, not
	/// wall-clock time.
	/// </summary>
	public static readonly TimeSpan AutosaveIntervalLocal = TimeSpan.FromMinutes( 1 );
	public static readonly TimeSpan AutosaveIntervalCloud = TimeSpan.FromMinutes( 10 );

	public static string ChannelId;

	/// <summary>
	/// Holds one entry per running load or save; an entry is removed by type, not by caller.
	/// </summary>
	List<LoadTypes> loading = new List<LoadTypes>();
	LoadTypes lastLoad;
	int saveFrame;
	/// <summary>
	/// Starts at -1 so Time.time - loadTime is at least 1 at startup, well past the 0.3 s icon fade
	/// window.
	/// </summary>
	float loadTime = -1;

	public DLG_CloudConflict DLG_CloudConflict;
	public Image IMG_Cloud;

	/// <summary>
	/// Counts consecutive failed cloud writes and is reset to zero by the next successful one.
	/// </summary>
	int FailedCloudSaves;

	public bool IsLoading => loading.Count > 0;
	public bool IsLoadingOrLoggingIn => IsLoading || GPGames.Instance.IsLoggingIn;
	public LoadTypes LastLoadType => lastLoad;

	public int ActionsSinceSave { get; private set; }
	public int FramesSinceSave => Time.frameCount - saveFrame;

	[NonSerialized]
	public GameLoadData LocalSave = new GameLoadData {
		AllowSave = true
	};
	[NonSerialized]
	public GameLoadData CloudSave = new GameLoadData {
	};

	public TimeSpan TimeSinceLocalSave => LocalSave.TimeSincePersist;
	public TimeSpan TimeSinceCloudSave => CloudSave.TimeSincePersist;

	string GenerateChannelId() {
		// Range excludes int.MaxValue; the uint cast keeps negative values as large hex, e.g. -1
		// gives FFFFFFFF and 255 gives 000000FF.
		return ( (uint)UnityEngine.Random.Range( int.MinValue, int.MaxValue ) ).ToString( "X8" );
	}

	/// <summary>
	/// Must run before any load or save compares channel ids; the id is created once per install
	/// and then reused.
	/// </summary>
	public void Initialise() {
		if ( !PlayerPrefs.HasKey( ChannelIdKey ) ) {
			PlayerPrefs.SetString( ChannelIdKey, GenerateChannelId() );
			PlayerPrefs.Save();
		}
		ChannelId = PlayerPrefs.GetString( ChannelIdKey );
	}

	public GameLoadData GetSaveSlot( LoadSource source ) {
		return source.IsCloud ? CloudSave : LocalSave;
	}

	public void NotifySaveAction() {
		++ActionsSinceSave;
	}

	/// <summary>
	/// Only the first of overlapping operations sets lastLoad and loadTime, so the icon animation
	/// starts once. The returned id is the enum value, e.g. Save gives 0.
	/// </summary>
	public int NotifyLoadBegin( LoadTypes type ) {
		if ( !IsLoading ) {
			lastLoad = type;
			loadTime = Time.time;
		}
		loading.Add( type );
		return ( int )type;
	}
	/// <summary>
	/// When the last operation ends, loadTime restarts to drive the 0.3 s exit animation, and
	/// lastLoad picks its direction.
	/// </summary>
	public void NotifyLoadEnd( int id ) {
		loading.Remove( ( LoadTypes )id );
		if ( !IsLoading ) {
			loadTime = Time.time;
		}
		lastLoad = ( LoadTypes )id;
	}

	string GetLocalSaveKey( int s ) {
		// Example: s = 0 gives "GAME_Save", s = 2 gives "GAME_Save2".
		return GameSaveKey + ( s == 0 ? string.Empty : s.ToString() );
	}

	bool IsCloud( LoadSource source ) {
		return source.IsCloud;
	}

	/// <summary>
	/// Local data loads at once. On every login or logout the cloud is blocked first, and only a
	/// later AllowCloud after the cloud reply reopens it.
	/// </summary>
	public void LoadGame( Game game ) {
		TryLoadLocal( game );
		GPGames.Instance.WhenLogIn( signedIn => {
			DisallowCloud( "New user login or logout" );
			if ( signedIn ) {
				TryLoadCloud( game );
			}
		} );
	}
	/// <summary>
	/// With force false and no counted actions, the save is skipped if the last local save was
	/// within 5 s or fewer than 10 frames ago. Example: 3 s after a save with 0 actions, nothing
	/// happens; with 1 action it saves. The cloud is included only when the last cloud persist is
	/// over a minute old.
	/// </summary>
	public void AttemptSaveGame( bool force = true ) {
		bool save = true;
		if ( !force && ActionsSinceSave == 0 ) {
			if ( TimeSinceLocalSave <= TimeSpan.FromSeconds( 5 ) || FramesSinceSave < 10 )
				save = false;
		}
		if ( save ) {
			PerformSave( TimeSinceCloudSave > TimeSpan.FromMinutes( 1 ) );
		}
	}

	/// <summary>
	/// The load stays counted until the cloud callback returns; isexplicit selects CloudExplicit,
	/// which always leads to the conflict dialog.
	/// </summary>
	public void TryLoadCloud( Game game, bool isexplicit = false ) {
		int loadid = NotifyLoadBegin( LoadTypes.Load );

		TryLoadCloudData( data => {
			AttemptReload( data, isexplicit ? LoadSource.CloudExplicit : LoadSource.Cloud );
			NotifyLoadEnd( loadid );
		} );
	}
	/// <summary>
	/// Slots are tried from 0 upward, and missing, non-Base64 or corrupt slots are skipped. The
	/// first usable slot is applied, and the slot rotation runs only after the load counter is
	/// released.
	/// </summary>
	public void TryLoadLocal( Game game ) {
		int loadid = NotifyLoadBegin( LoadTypes.Load );
		int loadedSlot = -1;
		for ( int s = 0; s < Persistence.SaveKeeps; s++ ) {
			byte[] localdat = TryLoadLocalData( GetLocalSaveKey( s ) );
			if ( localdat == null )
				continue;
			GameMeta localmeta = LoadGameMeta( localdat, LoadSource.Local );
			if ( localmeta.IsCorrupt )
				continue; // try next slot
			AttemptReload( localdat, LoadSource.Local, localmeta );
			loadedSlot = s;
			break;
		}
		NotifyLoadEnd( loadid );

		if ( loadedSlot >= 0 ) {
			NotifyLocalLoadSuccess( loadedSlot );
		}
	}
	public void AttemptReload( byte[] data, LoadSource source ) {
		// Null or empty data gets a default meta instead of being parsed.
		GameMeta meta = data!=null && data.Length>0 ? LoadGameMeta( data, source ) : default( GameMeta );
		AttemptReload( data, source, meta );
	}

	public void AttemptReload( byte[] data, LoadSource source, GameMeta loadMeta ) {
		bool isCloud = IsCloud( source );

		// With no data, the cloud is opened for writing, and an explicit request uploads the
		// current game straight away.
		if ( data == null || data.Length == 0 ) {
			if ( isCloud ) {
				AllowCloud( "No cloud file yet", loadMeta );
			}
			if ( source == Persistence.LoadSource.CloudExplicit ) {
				PerformSave( true );
			}
			return;
		}

		// Metadata of the running game, shown next to the incoming one in the conflict dialog.
		var myMeta = GetGameMeta( Scene.Instance.Game );
		var game = Scene.Instance.Game;

		// If explicitly loading the cloud save, ALWAYS show conflict dialog
		if ( source == Persistence.LoadSource.CloudExplicit && DLG_CloudConflict != null) {
			ShowCloudConflict( loadMeta, myMeta, data, game, source );
			return;
		}

		var targetGameData = isCloud ? CloudSave : LocalSave;
		var competingData = isCloud ? LocalSave : CloudSave;

		// When a game is already running, valid data from the same channel with no more play time
		// than the other record is ignored. Example: incoming 2 h against 3 h is dropped, and for
		// the cloud it only sets the baseline. Corrupt or incompatible cloud data returns here
		// silently.
		if ( game.IsLoaded() ) {
			// Skip dialog if we're not forking (requiring a merge choice)
			if ( !loadMeta.IsCorrupt && !loadMeta.Incompatible && loadMeta.PlayTime <= competingData.Meta.PlayTime && loadMeta.ChannelId == ChannelId ) {
				if ( isCloud )
					AllowCloud( "Cloud is older", loadMeta );
				return;
			} else {
				if ( isCloud ) {
					if ( loadMeta.IsCorrupt || loadMeta.Incompatible ) {
						return;
					}
				}
			}
		}
		// Nothing is loaded from a corrupt save; for the cloud, writes stay disabled until a later
		// AllowCloud.
		if ( loadMeta.IsCorrupt ) {
			Game.Instance.ShowMessage( "Corrupt", "A problem was detected while loading" + ( source.IsCloud ? " from your cloud save" : string.Empty ), null, null, "OK" );
			if ( isCloud ) {
				DisallowCloud( "Incompatible game version." );
			}
			return;
		}
		// Incompatible data is never applied; a local mismatch is reported with both version
		// numbers.
		if ( loadMeta.Incompatible ) {
			if ( isCloud ) {
				DisallowCloud( "Incompatible game version." );
			} else {
				UnityEngine.Analytics.Analytics.CustomEvent( "LocalSaveError", new Dictionary<string, object> {
					{ "game_version", SerialVersion },
					{ "save_version", loadMeta.SerialVersion }
				} );
			}
			return;
		}

		bool forceConflict = false;

		// A cloud save forces the dialog when its channel differs, or when more than 14 s of play
		// exist locally. Example: same channel at 10 s loads directly, at 20 s it asks.
		if ( isCloud ) {
			if ( loadMeta.ChannelId != Persistence.ChannelId ) {
				Debug.LogWarning( "Channel missmatch L" + ChannelId + " C" + loadMeta.ChannelId );
				forceConflict = true;
			} else if ( game.IsLoaded() && game.Stats.ActiveGameTime > TimeSpan.FromSeconds( 14 ) ) {
				var timePlayed = game.Stats.ActiveGameTime;
				Debug.LogWarning( "Game progress at " + ( int )timePlayed.TotalMinutes + ":" + timePlayed.Seconds );
				forceConflict = true;
			}
		}
		// If a conflict is forced but no dialog is assigned, nothing is loaded and cloud state is
		// left as it is.
		if ( forceConflict ) {
			if ( DLG_CloudConflict != null ) {
				ShowCloudConflict( loadMeta, myMeta, data, game, source );
			}
		} else {
			LoadGame_DisplayError( data, game, source );
		}
	}
	/// <summary>
	/// Deserializes the full game from data, then applies the time passed since the saved
	/// UpdateTime. The result is recorded as a load, not a save. Failures are only logged for the
	/// cloud, but a local failure also shows a message and blocks cloud writes.
	/// </summary>
	void LoadGame_DisplayError( byte[] data, Game game, LoadSource source ) {
		try {
			GameMeta meta;
			using ( var ms = new System.IO.MemoryStream( data ) ) {
				meta = Serialize( new SerialReader( ms ), game );
				if ( game != null ) {
					// Calculate and distribute income
					Debug.Log( ( ( DateTime.UtcNow - meta.UpdateTime ).TotalHours.ToString( "0.0" ) ) + " hours passed since last save" );
					game.NotifyGameStart();
					game.UpdateTimePassed( true, true );
				}
			}
			NotifySaveCurrent( source, meta );
			if ( IsCloud( source ) ) {
				AllowCloud( "Loading from cloud.", meta );
			}
		} catch ( Exception _ex ) {
			Debug.LogError( "Unable to load! " + _ex );
			Debug.LogException( _ex );
			if ( !IsCloud( source ) ) {
				Scene.Instance.Game.ShowMessage( "Error", "We are terribly sorry, but your save file is corrupt.\nWe've loaded as much as we can.\nEmail us at support@studio.example to see what else we can do.", null, null, "OK" );
				DisallowCloud( "Local file corrupt." );
			}
		}
	}

	/// <summary>
	/// The game is serialized once, and the same bytes go to both targets. Local writes depend on
	/// LocalSave.AllowSave, which starts true; cloud writes also need saveCloud. forceCloud skips
	/// the check for a newer cloud save.
	/// </summary>
	public void PerformSave( bool saveCloud = true, bool forceCloud = false ) {
		bool hasProducts = false;
		if ( !hasProducts ) {
			GameMeta meta = default( GameMeta );
			byte[] rawdata;
			using ( var ms = new MemoryStream() ) {
				SerialWriter sw = new SerialWriter( ms ) {
					Version = SerialVersion
				};
				meta = Serialize( sw, Game.Instance );
				sw.Flush();
				Debug.Log( "Data size: " + ms.Length + " bytes" );
				rawdata = ms.ToArray();
			}
			if ( LocalSave.AllowSave )
				TrySaveLocalData( rawdata, meta );
			if ( CloudSave.AllowSave && saveCloud )
				TrySaveCloudData( rawdata, meta, forceCloud, result => { } );
		}
	}
	/// <summary>
	/// Besides deleting every slot, the channel is forked, so the next cloud reply mismatches and
	/// raises the conflict dialog instead of loading silently.
	/// </summary>
	public void Clear() {
		for ( int s = 0; s < Persistence.SaveKeeps; s++ ) {
			var key = GetLocalSaveKey( s );
			UnityEngine.PlayerPrefs.DeleteKey( key );
		}
		UnityEngine.PlayerPrefs.Save();

		ForkLocal();
	}

	/// <summary>
	/// An explicit cloud load: with no cloud file it uploads, otherwise it shows the conflict
	/// dialog.
	/// </summary>
	public void EnableCloudSave() {
		TryLoadCloud( Game.Instance, isexplicit: true );
	}

	/// <summary>
	/// The given meta becomes the baseline that TrySaveCloudData compares the current cloud file
	/// against.
	/// </summary>
	public void AllowCloud( string reason, GameMeta meta ) {
		CloudSave.AllowSave = true;
		CloudSave.Meta = meta;
	}

	public void DisallowCloud( string reason ) {
		CloudSave.AllowSave = false;
	}

	// Client has decided to no longer sync with cloud. New folder for clouds.
	public void ForkLocal() {
		// The new id is assigned to ChannelId and stored in one expression.
		PlayerPrefs.SetString( ChannelIdKey, ChannelId = GenerateChannelId() );
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Reads only the header by serializing with a null game. Any exception yields a meta flagged
	/// IsCorrupt instead of throwing. reportErrors false skips logging and analytics but still sets
	/// the flag.
	/// </summary>
	public GameMeta LoadGameMeta( byte[] data, LoadSource source, bool reportErrors=true ) {
		var meta = new GameMeta();
		try {
			meta = ReadGameMeta( data );
		} catch ( Exception e ) {
			if ( reportErrors ) {
				Debug.LogError( "Load meta failed because: " + e );
				// The text is shortened by these replacements and capped at 350 characters before
				// it is sent as an analytics event.
				string exname = e.ToString()
					.Replace( "System.IO.BinaryReader", "brdr" )
					.Replace( "System.IO.", "IO." )
					.Replace( "BinaryReader", "BRdr" )
					.Replace( "SerialReader.", "SRdr." )
					.Replace( "SerialWriter.", "SWrt." )
					.Replace( "Serializer.", "Slr." )
					.Replace( "Serialize", "Slz" )
					.Replace( "0x00000", "-" )
					.Replace( "filename unknown", "nofile" )
					.Replace( "EndOfStreamException", "EOSExc" );
				if ( exname.Length > 350 )
					exname = exname.Substring( 0, 350 );
				UnityEngine.Analytics.Analytics.CustomEvent( "loaderror", new Dictionary<string, object> {
					{ "error",  exname },
					{ "dlen", data.Length },
					{ "source", source.IsCloud ? "cloud" : "local" }
				} );
				Debug.LogException( e );
			}
			// Since the read threw, meta is still the fresh default here, so only IsCorrupt is
			// meaningful.
			meta.IsCorrupt = true;
		}
		return meta;
	}
	GameMeta ReadGameMeta( byte[] data ) {
		int v;
		return ReadGameMeta( data, out v );
	}

	/// <summary>
	/// The reader starts at the current SerialVersion, and the out value is whatever Serialize
	/// leaves in reader.Version.
	/// </summary>
	GameMeta ReadGameMeta( byte[] data, out int serialVersion ) {
		var reader = new SerialReader( new MemoryStream( data ) ) {
			Version = SerialVersion
		};
		reader.Version = SerialVersion;
		var meta = Serialize( reader, default( Game ) );
		serialVersion = reader.Version;
		return meta;
	}

	/// <summary>
	/// A snapshot of the running game for comparison in the conflict dialog; resource totals are
	/// narrowed to float.
	/// </summary>
	public GameMeta GetGameMeta( Game game ) {
		return new GameMeta {
			DeviceName = SystemInfo.deviceModel,
			SerialVersion = SerialVersion,
			ChannelId = ChannelId,
			Resource_Melons = ( float )game.SpaceMelons,
			Resource_Cores = ( float )game.PlanetCores,
			UpdateTime = game.UpdateTime,
			PlayTime = game.Stats.ActiveGameTime,
		};
	}

	public void ClearCloudSave() {
		var query = CreatenCloudQuery();
		// The stored cloud data is cleared only if the query starts successfully.
		query.Begin( init => {
			if ( init ) {
				query.Clear();
			}
		} );
	}

	/// <summary>
	/// If creating or starting the query throws, the callback receives null so callers still
	/// finish. Load is requested whether or not init succeeded.
	/// </summary>
	public void TryLoadCloudData( Action<byte[]> callback ) {
		try {
			var query = CreatenCloudQuery();
			query.Begin( init => {
				query.Load( callback );
			} );
		} catch ( Exception _ex ) {
			Debug.LogError( "Unable to load from cloud! " + _ex );
			Debug.LogException( _ex );
			if ( callback != null )
				callback( default( byte[] ) );
		}
	}
	/// <summary>
	/// Counted as a Save operation until it finishes; if init fails, it ends without invoking
	/// callback. A non-forced save first reads the cloud, and a newer or foreign file there is
	/// loaded instead of overwritten.
	/// </summary>
	public void TrySaveCloudData( byte[] data, GameMeta meta, bool forceSave, Action<bool> callback ) {
		var loadid = NotifyLoadBegin( LoadTypes.Save );
		var query = CreatenCloudQuery();
		query.Begin( ( init ) => {
			if ( !init ) {
				NotifyLoadEnd( loadid );
				return;
			}

			Action dosave = () => {
				query.Save( data, meta, save => {
					NotifyLoadEnd( loadid );
					if ( save ) {
						NotifySaveCurrent( LoadSource.Cloud, meta, true );
						FailedCloudSaves = 0;
					} else {
						FailedCloudSaves++;
					}
					callback( save );
				} );
			};
			if ( forceSave ) {
				dosave();
			} else {
				query.Load( loadeddata => {
					if ( loadeddata!=null && loadeddata.Length>0 ) {
						var cloudMeta = LoadGameMeta( loadeddata, LoadSource.Cloud );
						// Example: cloud holds 5 h of play while the baseline says 4 h, so the
						// cloud copy is loaded and no upload follows.
						if ( cloudMeta.PlayTime > CloudSave.Meta.PlayTime || cloudMeta.ChannelId!=CloudSave.Meta.ChannelId ) {
							AttemptReload( loadeddata, LoadSource.Cloud, cloudMeta );
							NotifyLoadEnd( loadid );
							// Don't save, we just loaded a moar recent save
							return;
						}
					}
					// Save our save
					dosave();
				} );
			}
		} );
	}

	public CloudQuery CreatenCloudQuery() {
		return new CloudQuery_GPG();
	}

	public static byte[] EmptyBytes = new byte[0];

	/// <summary>
	/// Returns null both for a missing key and for text that is not valid Base64.
	/// </summary>
	public byte[] TryLoadLocalData( string saveKey ) {
		if ( !PlayerPrefs.HasKey( saveKey ) )
			return null;
		string localSave = PlayerPrefs.GetString( saveKey );
		try {
			return Convert.FromBase64String( localSave );
		} catch ( FormatException ) {
			return null;
		}
	}
	/// <summary>
	/// Writes slot 0 only; older slots change only through the rotation after a successful slot-0
	/// load.
	/// </summary>
	public void TrySaveLocalData( byte[] data, GameMeta meta ) {
		string localSave = Convert.ToBase64String( data );
		PlayerPrefs.SetString( GameSaveKey, localSave );
		PlayerPrefs.Save();
		NotifySaveCurrent( LoadSource.Local, meta, true );
	}

	/// <summary>
	/// Because PlaytimeSincePersist subtracts the stored meta's play time, a load also restarts
	/// this countdown. Example: 70 s of play since the local meta triggers a save, with the cloud
	/// included after 10 min.
	/// </summary>
	public void Update() {
		if ( LocalSave.PlaytimeSincePersist > AutosaveIntervalLocal ) {
			PerformSave( CloudSave.PlaytimeSincePersist > AutosaveIntervalCloud );
		}
	}

	/// <summary>
	/// The icon is visible while anything is loading or logging in, and for 0.3 s after either
	/// ends.
	/// </summary>
	public void LateUpdate() {
		if ( IMG_Cloud != null ) {
			var gpgs = GPGames.Instance;
			float timeLoading = Time.time - loadTime;
			float timeLoggingIn = gpgs.TimeSinceLoggingIn;
			IMG_Cloud.enabled = IsLoading || gpgs.IsLoggingIn || timeLoading < 0.3f || timeLoggingIn < 0.3f;
			var iconRect = IMG_Cloud.rectTransform;
			var pivot = new Vector2( 0.5f, 0.5f );
			var scale = new Vector3( 1, 1, 1 );
			if ( IsLoading || timeLoading < 0.3f ) {
				var fling = LastLoadType == LoadTypes.Save ? Vector2.left : Vector2.up;
				// The pivot slides in from an offset of 1 to 0 over the first 0.3 s, left for
				// saves and up for loads, then slides back out after the end.
				pivot = pivot + fling * ( IsLoading ? Easing.PowerOut( 1.0f, 0.0f, 2f, Mathf.InverseLerp( 0, 0.3f, timeLoading ) ) : Easing.PowerIn( 0.0f, 1.0f, 2f, Mathf.InverseLerp( 0, 0.3f, timeLoading ) ) );
				// Each 2 s cycle wobbles only during its first second, since InverseLerp(1, 0, t)
				// is 0 for t from 1 to 2.
				float tshake = Mathf.Min( timeLoading, timeLoggingIn ) % 2;
				iconRect.localRotation = Quaternion.AngleAxis( 20 * Mathf.Sin( tshake * 3 ) * Mathf.InverseLerp( 1, 0, tshake ), Vector3.forward );
			}
			if ( gpgs.IsLoggingIn ) {
				// While logging in, the icon grows from 0 to full over 0.3 s, then pulses up to
				// 20% with a decay each second; after login it shrinks out unless a load is
				// running.
				scale = scale * Easing.PowerOut( 0.0f, 1.0f, 2f, Mathf.InverseLerp( 0, 0.3f, timeLoggingIn ) );
				float ts = timeLoggingIn % 1f;
				scale = scale * ( 1 + 0.2f * Mathf.Sin( ts * 40 ) * ( 1 - ts ) );
			} else if ( timeLoggingIn < 0.3f && !IsLoading ) {
				scale = scale * Easing.PowerIn( 1.0f, 0.0f, 2f, Mathf.InverseLerp( 0, 0.3f, timeLoggingIn ) );
			}
			iconRect.pivot = pivot;
			iconRect.localScale = scale;
		}
	}

	/// <summary>
	/// Cloud writes stay blocked until a choice is made, and dismissing the dialog leaves them
	/// blocked. Choosing the cloud loads the data and adopts its channel. Choosing local forks the
	/// channel, takes the cloud meta as baseline and force-uploads.
	/// </summary>
	void ShowCloudConflict( GameMeta loadMeta, GameMeta curMeta, byte[] data, Game game, LoadSource source ) {
		DisallowCloud( "Await confirmation dialog response." );
		if ( DLG_CloudConflict == null ) {
			return;
		}
		DLG_CloudConflict.InitialiseAndShow( curMeta, loadMeta, result => {
			if ( result == global::DLG_CloudConflict.Results.Cloud ) {
				// User wants cloud save
				LoadGame_DisplayError( data, game, source );
				PlayerPrefs.SetString( ChannelIdKey, ChannelId = loadMeta.ChannelId );
				PlayerPrefs.Save();
			} else if ( result == global::DLG_CloudConflict.Results.Local ) {
				// User does not want cloud save
				ForkLocal();
				AllowCloud( "User wishes to upload local file.", loadMeta );
				PerformSave( true, forceCloud: true );
			} else {
				// User decided to do nothing
			}
		} );
	}

	/// <summary>
	/// After a slot-0 load, each slot's text is copied one key up, starting from the highest so
	/// every value is read before it is replaced. Example: slot 1 goes to slot 2 before slot 0 goes
	/// to slot 1. Missing sources are skipped.
	/// </summary>
	void NotifyLocalLoadSuccess( int loadSlot ) {
		if ( loadSlot == 0 ) {
			for ( int i = SaveKeeps; i >= 1; i-- ) {
				string prev = GetLocalSaveKey( i - 1 );
				string curr = GetLocalSaveKey( i );
				if ( !PlayerPrefs.HasKey( prev ) )
					continue;
				PlayerPrefs.SetString( curr, PlayerPrefs.GetString( prev ) );
			}
		}
		if ( loadSlot > 0 ) {
			Debug.LogWarning( "Using fallback save: GAME_Save" + loadSlot );
		}
	}

	/// <summary>
	/// Runs for both loads and saves, so either one resets ActionsSinceSave and the frame counter.
	/// </summary>
	public void NotifySaveCurrent( LoadSource source, GameMeta meta, bool isSave = false ) {
		var data = GetSaveSlot( source );
		data.LastPersist = DateTime.UtcNow;
		data.Meta = meta;
		data.LastIsSave = isSave;
		saveFrame = Time.frameCount;
		ActionsSinceSave = 0;
	}

	/// <summary>
	/// Shared by reading and writing: the version passes through SerializeInline first and is
	/// copied into the meta, then Game.Serialize fills the rest by ref.
	/// </summary>
	static GameMeta Serialize( Serializer serializer, Game game ) {
		serializer.Version = serializer.SerializeInline( ( ushort )serializer.Version );
		GameMeta meta = new GameMeta { SerialVersion = serializer.Version };
		Game.Serialize( serializer, game, ref meta );
		return meta;
	}

	/// <summary>
	/// Equality compares both flags, so Cloud and CloudExplicit differ; code that only cares about
	/// the cloud reads IsCloud.
	/// </summary>
	public struct LoadSource {
		public static readonly LoadSource Local = new LoadSource( false, false );
		public static readonly LoadSource Cloud = new LoadSource( true, false );
		public static readonly LoadSource CloudExplicit = new LoadSource( true, true );

		public readonly bool IsCloud;
		public readonly bool IsExplicit;

		public LoadSource( bool iscloud, bool isexplicit ) {
			IsCloud = iscloud;
			IsExplicit = isexplicit;
		}

		public static bool operator ==( LoadSource l0, LoadSource l1 ) {
			return l0.IsCloud == l1.IsCloud && l0.IsExplicit == l1.IsExplicit;
		}
		public static bool operator !=( LoadSource l0, LoadSource l1 ) {
			return !( l0 == l1 );
		}
		public override bool Equals( object obj ) {
			return obj is LoadSource && ( LoadSource )obj == this;
		}
		public override int GetHashCode() {
			// bool hashes to 0 or 1, giving Local 0, Cloud 3 and CloudExplicit 4.
			return IsCloud.GetHashCode() * 3 + IsExplicit.GetHashCode();
		}
	}

	public enum LoadTypes : int {
		Save,
		Load,
	}

	/// <summary>
	/// LastPersist starts at MinValue, so TimeSincePersist is huge before the first persist. The
	/// default Meta makes PlaytimeSincePersist equal the total play time.
	/// </summary>
	public class GameLoadData {
		public GameMeta Meta;
		public bool LastIsSave;
		public bool AllowSave;
		public DateTime LastPersist = DateTime.MinValue;

		public TimeSpan PlaytimeSincePersist => Game.Instance.Stats.ActiveGameTime - Meta.PlayTime;
		public TimeSpan TimeSincePersist => DateTime.UtcNow - LastPersist;
	}
}
