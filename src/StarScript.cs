/*
 * Models one star and its planet: who owns it, a biomass economy, building counts, two defending
 * populations (hive and spire dudes), the fleets currently present and a queue of buildings.
 * During map generation, addConnections links the star to its nearest stars, rolls its rating and
 * class, and returns them in a ConnectionsInfo; FakeAddConnections applies such results to a star
 * directly. Each turn StarUpdate applies net income, grows populations, advances the head of the
 * production queue and then resolves combat, all reading and writing the same biomass, building
 * counts and population fields. ConsumeBiomass is the single path for spending and refunds, and it
 * sells buildings when biomass goes negative. SetLineControl must run before Focus, DeFocus or
 * OpenInfoBox, because those register and remove info boxes through the VectorGui.
 */
using UnityEngine;

public partial class StarScript : MonoBehaviour {

	/// <summary>
	/// Placeholder until addConnections or FakeAddConnections assigns the real index; it is shown
	/// in the info text and passed to owners and capture calls through GetIndex.
	/// </summary>
	private int index = 999;
	private VectorGui lineControl;
	private HelperClasses.Circle selfCircle;
	/// <summary>
	/// Empty rather than null, so the loops over connections work before any have been assigned.
	/// </summary>
	private HelperClasses.Connection[] connections = new HelperClasses.Connection[0];
	private HelperClasses.Line[] connectLines = new HelperClasses.Line[0];
	private HelperClasses.StarInfo information;
	private HelperClasses.InfoBox box;
	private HelperClasses.InfoBox fleetBox;
	private HelperClasses.InfoBox buildBox;
	private HelperClasses.InfoBox milBox;
	private HelperClasses.InfoBox resBox;
	private HelperClasses.InfoBox fightBox;
	/// <summary>
	/// Fleets at this star, including fleets launched from it; ResolveCombats treats every entry
	/// whose owner differs from this star's owner as hostile.
	/// </summary>
	private HelperClasses.Fleet[] fleetsAtStar = new HelperClasses.Fleet[0];
	/// <summary>
	/// Element 0 is the item being worked on; UpdatedProduction only ever advances or removes the
	/// head.
	/// </summary>
	private HelperClasses.QueuedBuilding[] productionQueue = new HelperClasses.QueuedBuilding[0];

	private HelperClasses.PlanetClass classification;

	private bool owned = false;
	private PlayerScript owner;
	private PlayerScript capturingPlayer;

	private float rating;
	private float maxRating;

	/// <summary>
	/// Current stock, kept at or below storageCapacity by ConsumeBiomass; baseStorage is the
	/// biomass cost of a terraformer in StartBuilding.
	/// </summary>
	private float biomass;
	private float income;
	private float upkeep;
	private float storageCapacity;
	private float baseStorage;

	private int numOfBatteries;
	private int numOfAccelerators;
	private int numOfHives;
	private int numOfSpires;

	/// <summary>
	/// The caps are the ceilings the growth steps clamp to; the combined spire and hive populations
	/// are the planet's defence.
	/// </summary>
	private float spirePopCap;
	private float hivePopCap;
	private float spireDudes;
	private float hiveDudes;

	private float hiveProduction;
	private float spireProduction;

	public GameObject planetGroup;

	private float acceleratorPrice;

	private PlanetScript localPlanetScript;

	private string starName = "Unnamed";

	/// <summary>
	/// cycleTime comes from SetRules or SetCycleTime; curCycle is reset to 0 on every turn the star
	/// is owned.
	/// </summary>
	private float cycleTime;
	private float curCycle;

	/// <summary>
	/// Set while hostile fleets are present; in that state hive growth and production stop and
	/// spire growth drops to one tenth.
	/// </summary>
	private bool underAttack = false;

	public AudioClip rotUpSound;

	/// <summary>
	/// Public defaults that SetRules overwrites with the match rules.
	/// </summary>
	public float hiveMaxPop = 60.0f;
	public float spireMaxPop = 100.0f;
	public float hiveDudeGeneration = 10.0f;
	public float spireDudeGeneration = 20.0f;

	/// <summary>
	/// Share of the total defenders dealt as damage to each hostile fleet per turn, e.g. 250 dudes
	/// deal 25.
	/// </summary>
	private float defenceStrength = 0.1f;
	public float hiveUpkeep = 100.0f;
	public float spireUpkeep = 80.0f;
	public float batteryUpkeep = 20.0f;
	public int acceleratorBuildTime = 5;
	public float batteryPrice = 200.0f;
	public int batteryBuildTime = 2;
	public float hivePrice = 1500.0f;
	public int hiveBuildTime = 4;
	public float spirePrice = 1500.0f;
	public int spireBuildTime = 4;
	public int terraformTime = 10;

	void Start () {	
		// Give initial circle colour
		selfCircle = new HelperClasses.Circle(transform, new Color(1f, 1f, 0f, 1f)); 
		// Give info
		string[] strings = {"Star Number: " + index, PlanetClassString(), null, null};
		// A client's FakeAddConnections and ForceHomeworld may come after Start; they rewrite
		// these two lines.
		information = new HelperClasses.StarInfo(strings); 
		// Back-reference so the shared StarInfo can reach this star, plus the sound played when
		// its box opens.
		information.owner = this;
		information.openSound = rotUpSound;
		// Make invisible infobox
		fleetBox = new HelperClasses.InfoBox(this.transform, information, Color.magenta, HelperClasses.InfoType.FLEETMENU);
		// OpenInfoBox later replaces both boxes with new ones that it registers with the line
		// control.
		fightBox = new HelperClasses.InfoBox(this.transform, information, Color.magenta, HelperClasses.InfoType.FIGHTMENU);
	}

	/// <summary>
	/// Copies every rule into the matching field; growthBuildTime feeds acceleratorBuildTime. Build
	/// times are read when an item is queued, so items queued before this call keep the old
	/// durations.
	/// </summary>
	public void SetRules(HelperClasses.StarRules rules){
		hiveMaxPop = rules.maxHivePop;
		spireMaxPop = rules.maxSpirePop;
		hiveDudeGeneration = rules.hiveGeneration;
		spireDudeGeneration = rules.spireGeneration;
		hiveUpkeep = rules.hiveUpkeep;
		spireUpkeep = rules.spireUpkeep;
		batteryUpkeep = rules.batteryUpkeep;
		acceleratorBuildTime = rules.growthBuildTime;
		batteryPrice = rules.batteryPrice;
		batteryBuildTime = rules.batteryBuildTime;
		hivePrice = rules.hivePrice;
		hiveBuildTime = rules.hiveBuildTime;
		spirePrice = rules.spirePrice;
		spireBuildTime = rules.spireBuildTime;
		terraformTime = rules.terraformTime;
		cycleTime = rules.cycleTime;
	}

	public string GetName () {
		return starName;
	}
	
	public HelperClasses.StarInfo GetInfo () {
		return information;
	}

	public PlayerScript GetOwner () {
		return owner;
	}
	
	/// <summary>
	/// Refuses to send more than the current hive population. Hives are removed by rounding up
	/// whole hive loads, e.g. 70 dudes with hiveMaxPop 60 removes 2 hives. The fleet is registered
	/// with its owner and also stored here, so it starts at this star, and ResolveCombats skips it
	/// because it has the same owner.
	/// </summary>
	public void LaunchFleet (float dudesToLaunch) {
		if (dudesToLaunch > hiveDudes) {
			Debug.LogError("Tried to launch too many dudes! Possible error?");
			return;
		}

		hiveDudes -= dudesToLaunch;
		numOfHives -= Mathf.CeilToInt(dudesToLaunch / hiveMaxPop);
		HelperClasses.Fleet launchedFleet = new HelperClasses.Fleet(owner, dudesToLaunch, this.transform);
		owner.AddFleet(launchedFleet);
		AddFleet(launchedFleet);
	}

	/// <summary>
	/// Mirror of LaunchFleet: landing 70 dudes with hiveMaxPop 60 adds 70 population and 2 hives.
	/// </summary>
	public void LandFleet (float dudesToLand) {
		hiveDudes += dudesToLand;
		numOfHives += Mathf.CeilToInt(dudesToLand / hiveMaxPop);
	}

	/// <summary>
	/// Appends to a copy one slot longer; duplicates are not checked, so the same fleet can be
	/// listed twice.
	/// </summary>
	public void AddFleet (HelperClasses.Fleet newFleet) {
		HelperClasses.Fleet[] newFleets = new HelperClasses.Fleet[fleetsAtStar.Length + 1];
		for (int i = 0; i < newFleets.Length; i++) {
			if (i == fleetsAtStar.Length) {
				newFleets[i] = newFleet;
			} else {
				newFleets[i] = fleetsAtStar[i];
			}
		}
		fleetsAtStar = newFleets;
	}

	/// <summary>
	/// Packs every entry except those equal to removed to the front, counting skipped entries in
	/// diff, then trims diff slots. All copies of the fleet go; if it is absent, the result has the
	/// same length.
	/// </summary>
	public void RemoveFleet (HelperClasses.Fleet removed) {
		HelperClasses.Fleet[] newFleets = new HelperClasses.Fleet[fleetsAtStar.Length];

		int diff = 0;

		for (int i = 0; i < fleetsAtStar.Length; i++) {
			if (fleetsAtStar[i] != removed) {
				newFleets[i - diff] = fleetsAtStar[i];
			} else {
				diff ++;
			}
		}
		
		fleetsAtStar = newFleets;
		newFleets = new HelperClasses.Fleet[fleetsAtStar.Length - diff];

		for (int i = 0; i < newFleets.Length; i++) {
			newFleets[i] = fleetsAtStar[i];
		}

		fleetsAtStar = newFleets;
	}

	public HelperClasses.QueuedBuilding[] GetProductionQueue () {
		return productionQueue;
	}

	/// <summary>
	/// Chooses the build time by type. A terraformer is dropped without queuing unless exactly 5
	/// accelerators exist. Other types are queued without a cost check; UpdatedProduction checks
	/// them with CanBuild when they reach the head.
	/// </summary>
	public void AddToProductionQueue (HelperClasses.BuildingType typeToBuild) {
		int buildTime = 0;
		switch (typeToBuild)
		{
		case HelperClasses.BuildingType.BATTERY:
			buildTime = batteryBuildTime;
			break;
		case HelperClasses.BuildingType.GROWTH:
			buildTime = acceleratorBuildTime;
			break;
		case HelperClasses.BuildingType.HIVE:
			buildTime = hiveBuildTime;
			break;
		case HelperClasses.BuildingType.SPIRE:
			buildTime = spireBuildTime;
			break;
		case HelperClasses.BuildingType.TERRAFORMER:
			if (numOfAccelerators != 5) {
				return;
			}
			buildTime = terraformTime;
			break;
		}

		HelperClasses.QueuedBuilding[] newQueue = new HelperClasses.QueuedBuilding[productionQueue.Length + 1];

		for (int i = 0; i < newQueue.Length; i++) {
			if (i < productionQueue.Length) {
				newQueue[i] = productionQueue[i];
			} else {
				newQueue[i] = new HelperClasses.QueuedBuilding(typeToBuild, buildTime);
			}
		}

		productionQueue = newQueue;
	}

	/// <summary>
	/// Tests whether the building could ever be paid for, comparing prices with storageCapacity
	/// rather than current biomass (StartBuilding checks biomass). Batteries stop at 10 and
	/// accelerators at 5. A terraformer needs all 5 accelerators and a class below JUNGLE, the
	/// highest class.
	/// </summary>
	public bool CanBuild (HelperClasses.BuildingType typeToBuild) {
		switch (typeToBuild)
		{
		case HelperClasses.BuildingType.BATTERY:
			if (numOfBatteries == 10 || storageCapacity < batteryPrice) {
				return false;
			}
			break;
		case HelperClasses.BuildingType.GROWTH:
			if (numOfAccelerators == 5 || storageCapacity < acceleratorPrice) {
				return false;
			}
			break;
		case HelperClasses.BuildingType.HIVE:
			if (storageCapacity < hivePrice) {
				return false;
				
			}
			break;
		case HelperClasses.BuildingType.SPIRE:
			if (storageCapacity < spirePrice) {
				return false;
				
			}
			break;
		case HelperClasses.BuildingType.TERRAFORMER:
			if (numOfAccelerators != 5 || classification == HelperClasses.PlanetClass.JUNGLE) {
				return false;
			}
			break;
		default:
			break;
		}
		return true;
	}
	
	/// <summary>
	/// Pays the price through ConsumeBiomass only when the current biomass covers it; a terraformer
	/// costs baseStorage. False means the item waits, and unknown types never start.
	/// </summary>
	public bool StartBuilding (HelperClasses.BuildingType typeToBuild) {
		switch (typeToBuild)
		{
		case HelperClasses.BuildingType.BATTERY:
			if (biomass < batteryPrice) {
				return false;
			}
			ConsumeBiomass(batteryPrice);
			break;
		case HelperClasses.BuildingType.GROWTH:
			if (biomass < acceleratorPrice) {
				return false;
			}
			ConsumeBiomass(acceleratorPrice);
			break;
		case HelperClasses.BuildingType.HIVE:
			if (biomass < hivePrice) {
				return false;
			}
			ConsumeBiomass(hivePrice);
			break;
		case HelperClasses.BuildingType.SPIRE:
			if (biomass < spirePrice) {
				return false;
			}
			ConsumeBiomass(spirePrice);
			break;
		case HelperClasses.BuildingType.TERRAFORMER:
			if (biomass < baseStorage) {
				return false;
			}
			ConsumeBiomass(baseStorage);
			break;
		default:
			return false;
		}
		return true;
	}

	/// <summary>
	/// Instantiates the planetGroup prefab at the star, initialises its PlanetScript with the
	/// shared StarInfo and attaches build, resource and military boxes to the planet's transform,
	/// which it returns.
	/// </summary>
	public Transform Focus () {
		GameObject local = (GameObject)Instantiate(planetGroup, transform.position, transform.rotation);
		localPlanetScript = local.GetComponent<PlanetScript>();
		localPlanetScript.Init(information);

		buildBox = new HelperClasses.InfoBox(localPlanetScript.planet.transform, information, Color.magenta, HelperClasses.InfoType.BUILDMENU);
		lineControl.AddInfoBox(buildBox);

		resBox = new HelperClasses.InfoBox(localPlanetScript.planet.transform, information, Color.magenta, HelperClasses.InfoType.RESMENU);
		lineControl.AddInfoBox(resBox);

		milBox = new HelperClasses.InfoBox(localPlanetScript.planet.transform, information, Color.magenta, HelperClasses.InfoType.MILMENU);
		lineControl.AddInfoBox(milBox);

		return localPlanetScript.planet.transform;
	}

	/// <summary>
	/// Undoes Focus, so it relies on Focus having set localPlanetScript and the three boxes.
	/// </summary>
	public void DeFocus() {
		localPlanetScript.FadeOut();
		lineControl.RemoveInfoBox(buildBox);
		lineControl.RemoveInfoBox(resBox);
		lineControl.RemoveInfoBox(milBox);
	}

	public void SetCycleTime (float newCycles) {
		cycleTime = newCycles;
	}

	/// <summary>
	/// Takes the index off the previous owner's list before adding it to the new owner's; recapture
	/// by the same player removes it and adds it again.
	/// </summary>
	public void Capture (PlayerScript newOwner) {
		if (owned) {
			owner.RemoveStar(GetIndex());
		}
		owned = true;
		owner = newOwner;
		owner.AddStar(GetIndex());
 	}
	
	// cycle the star through one turn
	public void StarUpdate () {
		UpdateDerivedValues();
		if (owned) {
			// Net income enters as negative consumption: income 500 and upkeep 300 give
			// ConsumeBiomass(-200), which adds 200 up to storage. When upkeep is higher, the
			// shortfall makes ConsumeBiomass sell buildings.
			ConsumeBiomass(-(income - upkeep));

			// Spire growth runs even under attack, at reduced rate, while hive growth and
			// production are paused.
			DoSpireGrowth();

			if (!underAttack) {
				DoHiveGrowth();
			}

			curCycle = 0;

			if (!underAttack) {
				UpdatedProduction();
			}
		}

		// Runs for unowned stars too, which is how a fleet arriving at a neutral planet captures
		// it.
		ResolveCombats();
	}

	// add dudes to planet, calculating wastage
	private void DoSpireGrowth () {
		// Overflow above the cap is refunded as biomass: cap 300, population 320, spireMaxPop 100
		// and spirePrice 1500 refund 20/100 × 1000 = 200. The refund passes through
		// ConsumeBiomass, so it is clamped to storage.
		float generatedDudes = spireProduction;

		if (underAttack) {
			generatedDudes /= 10;
		}

		spireDudes += generatedDudes;
		float unitCost = 0;

		if (spireDudes > spirePopCap) {
			unitCost += (spireDudes - spirePopCap) / spireMaxPop * (spirePrice/1.5f);
			Debug.Log("Refunding Spires");
			spireDudes = spirePopCap;
		}

		ConsumeBiomass(-unitCost);
	}

	/// <summary>
	/// Same overflow refund for hives: 30 over with hiveMaxPop 60 and hivePrice 1500 refunds 30/60
	/// × 1000 = 500.
	/// </summary>
	private void DoHiveGrowth () {
		hiveDudes += hiveProduction;
		float unitCost = 0;

		if (hiveDudes > hivePopCap) {
			unitCost += (hiveDudes - hivePopCap) / hiveMaxPop * (hivePrice/1.5f);
			Debug.Log("Refunding Hives");
			hiveDudes = hivePopCap;
		}

		ConsumeBiomass(-unitCost);
	}

	/// <summary>
	/// Walks the fleets and ignores those owned by this star's owner.
	/// </summary>
	private void ResolveCombats () {
		// are there enemy armies?
		int spots = 0;

		for (int i = 0; i < fleetsAtStar.Length; i++) {
			if (fleetsAtStar[i].GetOwner() == owner) {
				continue;
			} else {
				// At a neutral star the first foreign fleet claims it and lands, and the loop
				// stops, so only one fleet acts that turn.
				if (owner == null) {
					Debug.Log("Arrived at neutral planet");
					fleetsAtStar[i].engine.Capture(GetIndex(), fleetsAtStar[i].GetOwner().playerNumber);
					fleetsAtStar[i].LandHere();
					break;
				}

				Debug.Log("Fleet at enemy planet");
				spots ++;
				// The owner is warned only on the first turn of an attack.
				if (!underAttack) {
					owner.WarnPlayer(Color.red, GetIndex(), "Planet at " + starName + " is under attack!!");
				}
				underAttack = true;
				// Each hostile fleet first takes damage scaled by the defenders' total and then
				// deals its attack power, so a fleet listed later meets a weakened garrison.
				fleetsAtStar[i].DepleteStrength((spireDudes + hiveDudes) * defenceStrength);
				ConsumeDudes(fleetsAtStar[i].GetAttackPower());

				if (spireDudes + hiveDudes <= 0) {
					// defending forces are depleted
					Debug.Log("There are no dudes remaining on this planet, it will now be captured");
					// On capture the spires and hives are wiped and the class drops one step,
					// except that BARREN stays BARREN, and the info line is refreshed before
					// capture is requested for the attacker.
					numOfSpires = 0;
					numOfHives = 0;
					if (classification != HelperClasses.PlanetClass.BARREN) {
						classification--;
						information.textLines[1] = PlanetClassString();
					}
					capturingPlayer = fleetsAtStar[i].GetOwner();
					owner.WarnPlayer(capturingPlayer.playerColour, GetIndex(), starName + " lost to " + capturingPlayer.playerName);
					fleetsAtStar[i].engine.Capture(GetIndex(), fleetsAtStar[i].GetOwner().playerNumber);
					fleetsAtStar[i].LandHere();
					break;
				}
			}			
		}

		// With no hostile fleet left the attack ends. The defended note is skipped when the owner
		// is the player recorded in capturingPlayer.
		if (spots == 0) {
			if (underAttack && owner != capturingPlayer) {
				owner.AddNote(new HelperClasses.Notification("Successfully defended planet at " + starName, Color.white, index));
			}
			underAttack = false;
		}
	}

	/// <summary>
	/// Spires absorb damage first. A spire is lost when the population falls more than three
	/// spires' worth below the cap, e.g. cap 500 and spireMaxPop 100 lose a spire below 200, at
	/// most one per call. Damage beyond the spire population comes off hives, which can go below
	/// zero; ResolveCombats tests for that.
	/// </summary>
	private void ConsumeDudes (float dudesConsumed) {
		if (dudesConsumed <= spireDudes) {
			spireDudes -= dudesConsumed;
			if (spirePopCap - spireDudes > spireMaxPop * 3) {
				numOfSpires--;
			}
		} else {
			dudesConsumed -= spireDudes;
			spireDudes = 0;
			hiveDudes -= dudesConsumed;
		}
		Debug.Log("Planet took " + dudesConsumed + " damage, now only " + (spireDudes + hiveDudes) + " dudes remain");
	} 

	/// <summary>
	/// Positive amounts spend and negative amounts add. After clamping to storage, any deficit is
	/// covered by selling buildings at half price: batteries first, then hives, then spires. For
	/// example, -150 with batteryPrice 200 sells two batteries and ends at +50. If nothing is left
	/// to sell, the balance stays negative.
	/// </summary>
	public void ConsumeBiomass (float consumeAmount) {
		biomass -= consumeAmount;
		if (biomass > storageCapacity) {
			biomass = storageCapacity;
		}
		while (biomass < 0 && numOfBatteries > 0) {
			numOfBatteries -= 1;
			biomass += batteryPrice/2;
		}
		while (biomass < 0 && numOfHives > 0) {
			numOfHives -= 1;
			biomass += hivePrice/2;
		}
		while (biomass < 0 && numOfSpires > 0) {
			numOfSpires -= 1;
			biomass += spirePrice/2;
		}
	}

	/// <summary>
	/// Drops the head of the queue; the queue must not be empty, since a negative array size
	/// throws.
	/// </summary>
	public void CancelCurrentProduction () {
		HelperClasses.QueuedBuilding[] smallerQueue = new HelperClasses.QueuedBuilding[productionQueue.Length - 1];
		for (int i = 0; i < smallerQueue.Length; i++) {
			smallerQueue[i] = productionQueue[i + 1];
		}

		productionQueue = smallerQueue;
	}

	/// <summary>
	/// Out-of-range positions are ignored; later items shift down one place. The parameter hides
	/// the index field within this method.
	/// </summary>
	public void CancelProductionAtIndex (int index) {
		if (index >= productionQueue.Length || index < 0) {
			return;
		}

		HelperClasses.QueuedBuilding[] smaller = new HelperClasses.QueuedBuilding[productionQueue.Length -1];
		for (int i = 0; i < smaller.Length; i++) {
			if (i < index) {
				smaller[i] = productionQueue[i];
			} else {
				smaller[i] = productionQueue[i+1];
			}
		}

		productionQueue = smaller;
	}

	/// <summary>
	/// Recursive step on the queue head. If the head cannot be built even with full storage, it is
	/// discarded and the next item is tried.
	/// </summary>
	private void UpdatedProduction () {
		if (productionQueue.Length > 0) {
			if (!productionQueue[0].CheckIsBuilding()) {
				if (! CanBuild(productionQueue[0].GetBuildingType())) {
					CancelCurrentProduction();
					UpdatedProduction();
					return;
				}
				// If the biomass is short the head waits and nothing more happens this turn. If
				// the item completes at once, it is applied, popped, and the next item is
				// processed.
				if (StartBuilding(productionQueue[0].GetBuildingType())) {
					if (productionQueue[0].IsFinished()) {
						switch (productionQueue[0].GetBuildingType())
						{
						case HelperClasses.BuildingType.BATTERY:
							numOfBatteries ++;
							break;
						case HelperClasses.BuildingType.GROWTH:
							numOfAccelerators ++;
							break;
						case HelperClasses.BuildingType.HIVE:
							numOfHives ++;
							break;
						case HelperClasses.BuildingType.SPIRE:
							numOfSpires ++;
							break;
						case HelperClasses.BuildingType.TERRAFORMER:
							// Terraforming consumes the batteries and accelerators, clears the
							// terraforming flag and raises the class one step.
							numOfBatteries = 0;
							numOfAccelerators = 0;
							information.terraforming = false;
							classification = classification + 1;
							Debug.Log("PLANET UPGRADED!!!!");
							information.textLines[1] = PlanetClassString();
							break;
						default:
							break;
						}

						HelperClasses.QueuedBuilding[] newArray = new HelperClasses.QueuedBuilding[productionQueue.Length - 1];

						for (int i = 0; i < newArray.Length; i++) {
							newArray[i] = productionQueue[i+1];
						}

						productionQueue = newArray;

						UpdatedProduction();
						return;
					}

					return;
				}
			} else {
				// An item already under way is applied and popped when finished, and the recursion
				// lets several finished items complete in one turn.
				if (productionQueue[0].IsFinished()) {
					switch (productionQueue[0].GetBuildingType())
					{
					case HelperClasses.BuildingType.BATTERY:
						numOfBatteries ++;
						break;
					case HelperClasses.BuildingType.GROWTH:
						numOfAccelerators ++;
						break;
					case HelperClasses.BuildingType.HIVE:
						numOfHives ++;
						break;
					case HelperClasses.BuildingType.SPIRE:
						numOfSpires ++;
						break;
					case HelperClasses.BuildingType.TERRAFORMER:
						numOfBatteries = 0;
						numOfAccelerators = 0;
						information.terraforming = false;
						classification = classification + 1;
						Debug.Log("PLANET UPGRADED!!!!");
						information.textLines[1] = PlanetClassString();
						break;
					default:
						break;
					}

					HelperClasses.QueuedBuilding[] newArray = new HelperClasses.QueuedBuilding[productionQueue.Length - 1];
					
					for (int i = 0; i < newArray.Length; i++) {
						newArray[i] = productionQueue[i+1];
					}
					
					productionQueue = newArray;

					UpdatedProduction();
					return;
				}
			}
		}
	}

	/// <summary>
	/// Replaces the connection array wholesale.
	/// </summary>
	public void SetVoidConnections (HelperClasses.Connection[] newConns) {
		connections = newConns;
	}

	public int GetIndex() {
		return index;
	}

	/// <summary>
	/// Per-class multiplier from 0.1 for BARREN to 3.0 for JUNGLE; any other value gives 0.
	/// </summary>
	float PlanetClassModifier () {
		float retVal = 0;
		switch (classification)
		{
		case HelperClasses.PlanetClass.BARREN :
			retVal = 0.1f;
			break;
		case HelperClasses.PlanetClass.DESERT :
			retVal = 0.5f;
			break;
		case HelperClasses.PlanetClass.TERRESTRIAL :
			retVal = 1.0f;
			break;
		case HelperClasses.PlanetClass.AQUATIC :
			retVal = 2.0f;
			break;
		case HelperClasses.PlanetClass.JUNGLE :
			retVal = 3.0f;
			break;
		}
		return retVal;
	}

	/// <summary>
	/// Text shown in the second info line; any other class gives an empty string.
	/// </summary>
	string PlanetClassString () {
		string retVal = "";
		switch (classification)
		{
		case HelperClasses.PlanetClass.BARREN :
			retVal = "Barren Planet";
			break;
		case HelperClasses.PlanetClass.DESERT :
			retVal = "Desert Planet";
			break;
		case HelperClasses.PlanetClass.TERRESTRIAL :
			retVal = "Terrestrial Planet";
			break;
		case HelperClasses.PlanetClass.AQUATIC :
			retVal = "Aquatic Planet";
			break;
		case HelperClasses.PlanetClass.JUNGLE :
			retVal = "Jungle Planet";
			break;
		}
		return retVal;
	}


	/// <summary>
	/// Applies generation results held elsewhere. newClass 0–4 uses the same numbering as the
	/// classnumber that addConnections returns; other values leave the class unchanged. The text
	/// lines are updated only if Start has already built the StarInfo; otherwise Start picks up
	/// these values.
	/// </summary>
	public void FakeAddConnections(HelperClasses.Connection[] newConnects, float newRating, int newClass, int newIndex, string newName)
	{
		connections = newConnects;
		index = newIndex;
		starName = newName;
		maxRating = newRating;

		if (newClass == 0) {
			classification = HelperClasses.PlanetClass.BARREN;
		} else if (newClass == 1) {
			classification = HelperClasses.PlanetClass.DESERT;
		} else if (newClass == 2) {
			classification = HelperClasses.PlanetClass.TERRESTRIAL;
		} else if (newClass == 3) {
			classification = HelperClasses.PlanetClass.AQUATIC;
		} else if (newClass == 4) {
			classification = HelperClasses.PlanetClass.JUNGLE;
		}
		if (information != null) {
			information.textLines[0] = "Star Number: " + index;
			information.textLines[1] = PlanetClassString();
		}
	}

	public HelperClasses.ConnectionsInfo addConnections (HelperClasses.StarField stars, int maxConnections, int starIndex, float maxDist, string newName)
	{
		starName = newName;
		index = starIndex;
		// Slots already filled by other stars' reservations count against maxConnections.
		int numConns = maxConnections;
		for (int i = 0; i < connections.Length; i++) {
			if (connections[i].GetValid()) {
				numConns --;
			}
		}

		// Requests only the remaining number of closest eligible stars within maxDist.
		Transform[] closest = stars.GetNClosestValid(numConns, transform, maxDist);

		// Fills each free slot with a link to the next close star and reserves the reverse link in
		// that star's first free slot, so both ends share the connection. The number of links is
		// also limited by the length of the connections array.
		for (int i = 0, j = 0; i < connections.Length && j < closest.Length; i++) {
			if (!connections[i].GetValid()) {
				closest[j].GetComponent<StarScript>().ReserveConnection(new HelperClasses.Connection(transform));
				connections[i] = new HelperClasses.Connection(closest[j++]);
			}
		}

		// send this star's star info back to the field
		HelperClasses.ConnectionsInfo retVal = new HelperClasses.ConnectionsInfo();

		// Unity's integer Range excludes the maximum, so the rating is 200–299.
		maxRating = Random.Range(200, 300);
		retVal.rating = maxRating;

		retVal.index = index;
		retVal.starName = starName;

		// Also the integer overload, giving 0–9. The thresholds then give BARREN for 0–1, DESERT
		// for 2–3, TERRESTRIAL for 4–6, AQUATIC for 7–8 and JUNGLE for 9, i.e. 2, 2, 3, 2 and 1
		// chances in 10.
		float planetClassNumber = Random.Range(0, 10);

		if (planetClassNumber < 1.5) {
			retVal.classnumber = 0;
			classification = HelperClasses.PlanetClass.BARREN;
		} 
		if (planetClassNumber >= 1.5 && planetClassNumber < 4) {
			retVal.classnumber = 1;
			classification = HelperClasses.PlanetClass.DESERT;
		} 
		if (planetClassNumber >= 4 && planetClassNumber < 7) {
			retVal.classnumber = 2;
			classification = HelperClasses.PlanetClass.TERRESTRIAL;
		} 
		if (planetClassNumber >= 7 && planetClassNumber < 9) {
			retVal.classnumber = 3;
			classification = HelperClasses.PlanetClass.AQUATIC;
		} 
		if (planetClassNumber >= 9) {
			retVal.classnumber = 4;
			classification = HelperClasses.PlanetClass.JUNGLE;
		}

		// Strips unfilled slots so the returned array holds only real links.
		cullInvalid();
		retVal.connections = connections;
		return retVal;
	}

	public void SetLineControl (VectorGui newControl) {
		lineControl = newControl;
	}

	/// <summary>
	/// Two passes: one counts the invalid entries and one copies the valid ones in their original
	/// order into an exact-size array.
	/// </summary>
	void cullInvalid() {
		int numCulled = 0;

		for (int i = 0; i < connections.Length; i++) {
			if (!connections[i].GetValid()) {
				numCulled ++;
			}
		}

		HelperClasses.Connection[] newConnections = new HelperClasses.Connection[connections.Length - numCulled];
		int newCount = 0;

		for (int i = 0; i < connections.Length; i++) {
			if (connections[i].GetValid()) {
				newConnections[newCount] = connections[i];
				newCount++;
			}
		}

		connections = newConnections;
	}

	/// <summary>
	/// Writes into the first free slot. If the star is already full, it logs and changes nothing.
	/// </summary>
	void ReserveConnection (HelperClasses.Connection toReserve) {
		if (GetReserved()) {
			Debug.Log("This Star is already Booked Out.");
		}
		for (int i = 0; i < connections.Length; i++) {
			if (!connections[i].GetValid()) {
				connections[i] = toReserve;
				break;
			}
		}
	}

	/// <summary>
	/// True when no slot is free, including when the array is empty.
	/// </summary>
	public bool GetReserved () {
		bool isReserved = true;
		for (int i = 0; i < connections.Length; i++) {
			if (!connections[i].GetValid()) {
				isReserved = false;
			}
		}
		return isReserved;
	}

	public void TurnOff () {
		LightUp(1, 1, false, new Transform[0]);
	}

	/// <summary>
	/// Opening creates three new boxes on each call and registers them; closing removes the most
	/// recent ones. The null check skips removal before the first open.
	/// </summary>
	public void OpenInfoBox (bool on) {
		if (on) {
			box = new HelperClasses.InfoBox(transform, information, Color.magenta, HelperClasses.InfoType.STAR);
			box.rotation = 60;
			lineControl.AddInfoBox(box);
			fleetBox = new HelperClasses.InfoBox(transform, information, Color.magenta, HelperClasses.InfoType.FLEETMENU);
			lineControl.AddInfoBox(fleetBox);
			fightBox = new HelperClasses.InfoBox(transform, information, Color.magenta, HelperClasses.InfoType.FIGHTMENU);
			lineControl.AddInfoBox(fightBox);
		} else if (box != null) {
			lineControl.RemoveInfoBox(box);
			lineControl.RemoveInfoBox(fleetBox);
			lineControl.RemoveInfoBox(fightBox);
		}
	}

	/// <summary>
	/// Returns one target per connection, in the same order as the connections.
	/// </summary>
	public Transform[] GetConnectedTransforms () {
		Transform[] retVal = new Transform[connections.Length];
		for (int i = 0; i < retVal.Length; i++) {
			retVal[i] = connections[i].GetTarget();
		}

		return retVal;
	}

	/// <summary>
	/// 300 is above the 200–299 range that generation rolls. owner must be set before this call,
	/// because its networkView is read.
	/// </summary>
	public void ForceHomeworld () {
		maxRating = 300f;
		classification = HelperClasses.PlanetClass.JUNGLE;
		if (information != null) {
			information.textLines[1] = PlanetClassString();
		}
		// Only the homeworld's own player moves the camera to it.
		if (owner.networkView.isMine) {
			// networkView.isMine is true only on the instance that owns the player's network view.
			owner.ForceSelectStar(index);
		}
	}

	/// <summary>
	/// Clears ownership and restores the yellow circle that Start gives.
	/// </summary>
	public void Abandon () {
		owner = null;
		owned = false;

		Debug.Log("Abandoning star");

		selfCircle = new HelperClasses.Circle(transform, new Color(1f, 1f, 0f, 1f)); 
	}
}
