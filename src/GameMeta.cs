/*
 * Summary of one save: its channel and device, two resource amounts, timing, format version and
 * corruption flag. A save counts as incompatible when its version is newer than
 * SaveVersion.Latest.
 */
using System;

using UnityEngine;


public struct GameMeta {
	public string ChannelId;
	public string DeviceName;

	public float Resource_Melons;
	public float Resource_Cores;

	public DateTime UpdateTime; // When it was last updated
	public TimeSpan PlayTime;

	public int SerialVersion;
	public bool IsCorrupt;

	public bool Incompatible {
		get { return SerialVersion > (int)SaveVersion.Latest; }
	}

	public override string ToString() {
		return "Melons: " + UIGame.StringifyValue(Resource_Melons) + " Cores: " + UIGame.StringifyValue(Resource_Cores);
	}
}
