/*
 * A galaxy entity that holds its planets, planet cores, far gate and merchant, plus a 16-bit
 * StateMask used both for flags and for 2-bit counters. Completion, unlock state and income are
 * all read from the planets. Prestige clears the mask and resets the planets, the taken cores and
 * the gate. Serialize reads or writes the mask and a bitmask of taken cores, each gated on the
 * save version.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class Galaxy : SolarEntity, ISerializedItemChar {

	public struct UniverseBindingData {
		public int GalaxyId;
	}

	/// <summary>
	/// The flags use the low bits while the counters take pairs of bits from the top, so the two
	/// uses share StateMask and must not overlap.
	/// </summary>
	public const ushort State_Visit = 1;
	public const ushort State_ShopVisit = 2;
	public const ushort State_SubSubspaceVisit = 4;
	public const ushort State_GateReveal = 8;

	public char FileId;
	public string Name;
	[Multiline]
	public string Description;
	public TextMeshPro TXT_Complete;

	public Transform PlanetsParent;

	[Header("Generated")]
	public Planet[] Planets;
	public SPlanetCore[] PlanetCores;
	public SFarGate Fargate;
	public SMerchant Merchant;

	public ushort StateMask = 0;

	public UniverseBindingData UniverseBinding;

	char ISerializedItemChar.FileId => FileId;

	public override float ExtentsSize => 2.0f;

	public bool GetIsComplete() {
		return Fargate != null && Fargate.IsUnlockable;
	}

	public virtual void Initialise(int galaxyId) {
		UniverseBinding = new UniverseBindingData() {
			GalaxyId = galaxyId,
		};

		for(int i = 0; i < Planets.Length; ++i) {
			Planets[i].Initialise(this, i);
		}
	}

	public bool HasStateFlag(ushort flag) {
		return (StateMask & flag) != 0;
	}
	/// <summary>
	/// Returns true only when the flag was not already set.
	/// </summary>
	public bool SetState(ushort flag) {
		bool previously = HasStateFlag(flag);
		StateMask |= flag;
		return !previously;
	}

	// Counter state
	public int GetCounter(int counterId) {
		// Counter c occupies the two bits starting at 16 - 2(c + 1), so counter 0 uses bits 14–15
		// and counter 1 uses bits 12–13; a counter reads as 0–3.
		return ((StateMask >> (16 - (counterId + 1) * 2)) & 3);
	}
	public void SetCounter(int counterId, int value) {
		int shift = (16 - (counterId + 1) * 2);
		// The counter's two bits are cleared before the new value is ORed in.
		StateMask &= (ushort)~(3 << shift);
		StateMask |= (ushort)(value << shift);
	}

	public int GetCoreCollectCount() {
		int amount = 0;
		for(int i = 0; i < PlanetCores.Length; ++i) {
			if(PlanetCores[i].IsTaken()) {
				++amount;
			}
		}

		return amount;
	}

	public bool GetIsUnlocked() {
		// A galaxy's unlock state is that of its first planet.
		return Planets[0].IsUnlockable;
	}
	public void NotifyUnlocked(bool unlocked = true) {
		Planets[0].Stats.MarkUnlocked(unlocked);
	}


	public float GetCompletePercentage() {
		float s = 0f;
		for(int i = 0; i < Planets.Length; ++i) {
			s += Planets[i].Stats.CompletePercentage;
		}
		// This is the average over the planets; with no planets the float division yields NaN.
		return s / Planets.Length;
	}

	public float EstimateIncomePerSecond() {
		float income = 0f;
		for(int i = 0; i < Planets.Length; ++i) {
			Planet p = Planets[i];
			World w = p.WorldInstance;
			if(w != null) {
				income += w.EstimateIncomePerSecond();
			}
		}

		return income;
	}

	public void Update() {
		if(TXT_Complete != null)
			TXT_Complete.text = (100f * GetCompletePercentage()).ToString("0") + "%";
	}

	public virtual void Prestige() {
		StateMask = 0;
		for(int i = 0; i < Planets.Length; ++i) {
			Planet p = Planets[i];
			p.Prestige();
		}

		for(int i = 0; i < PlanetCores.Length; ++i) {
			SPlanetCore c = PlanetCores[i];
			if(c.IsTaken()) {
				c.NotifyTaken(false);
			}
		}

		if(Fargate != null) {
			Fargate.Prestige();
		}
	}
	
	[ContextMenu("Pull Planets")]
	public void PullPlanets() {
		Planets = PlanetsParent.GetComponentsInChildren<Planet>();
		PlanetCores = PlanetsParent.GetComponentsInChildren<SPlanetCore>();
		SFarGate[] fg = PlanetsParent.GetComponentsInChildren<SFarGate>();
		// When several far gates exist, the last one found in the hierarchy is used.
		Fargate = fg.Length > 0 ? fg[fg.Length - 1] : null;
		Merchant = PlanetsParent.GetComponentInChildren<SMerchant>();
	}

	public static void Serialize(Serializer serializer, Galaxy galaxy) {
		// Flags
		if(serializer.Version >= (int)SaveVersion.U1P9ASGalaxyFlags) {
			// With a null galaxy a zero mask is written, and any value read is discarded.
			ushort galaxyStateMask = serializer.SerializeInline(galaxy != null ? galaxy.StateMask : (ushort)0);
			if(galaxy != null) {
				galaxy.StateMask = galaxyStateMask;
			}

			// Bit i marks core i as taken; a ushort holds bits for the first 16 cores.
			ushort m = 0;
			if(galaxy != null && galaxy.PlanetCores != null) {
				for(int i = 0; i < galaxy.PlanetCores.Length; ++i) {
					if(galaxy.PlanetCores[i].IsTaken()) {
						m |= (ushort)(1 << i);
					}
				}
			}

			// On this path, cores whose bit is set are notified as taken, and cores whose bit is
			// clear are left unchanged.
			if(serializer.Serialize(ref m)) {
				if(galaxy != null && galaxy.PlanetCores != null) {
					for(int i = 0; i < galaxy.PlanetCores.Length; ++i) {
						bool taken = (m & ((ushort)(1 << i))) != 0;

						if(taken) {
							galaxy.PlanetCores[i].NotifyTaken(true);
						}
					}
				}
			}
		}

		if(serializer.Version >= (int)SaveVersion.U2P4FastTravel) {
			SFarGate.Serialize(serializer, galaxy != null ? galaxy.Fargate : null);
		}
	}
}
