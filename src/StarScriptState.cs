using UnityEngine;

/// <summary>
/// The rest of StarScript: the values worked out from the star's buildings and the rules, the
/// StarInfo that the panels read, and the circle and lines that light the star up.
/// </summary>
public partial class StarScript : MonoBehaviour {

	void Update () {
		UpdateDerivedValues();
		UpdateInformation();
	}

	// Worked out again every frame and at the start of each cycle, from the building counts.
	private void UpdateDerivedValues () {
		hivePopCap = numOfHives * hiveMaxPop;
		spirePopCap = numOfSpires * spireMaxPop;

		hiveProduction = numOfHives * hiveDudeGeneration;
		spireProduction = numOfSpires * spireDudeGeneration;

		upkeep = numOfHives * hiveUpkeep + numOfSpires * spireUpkeep + numOfBatteries * batteryUpkeep;

		// Each accelerator adds a fifth of the rating, so the five allowed double the income.
		rating = maxRating * PlanetClassModifier();
		income = rating * (1 + numOfAccelerators / 5f);

		// Each battery adds a tenth of the base storage, so the ten allowed double it.
		baseStorage = maxRating * 10;
		storageCapacity = baseStorage + numOfBatteries * maxRating;
	}

	// Copies the star's state into the StarInfo that the panels and the planet view read.
	private void UpdateInformation () {
		information.planetClass = classification;
		information.batteries = numOfBatteries;
		information.acellerators = numOfAccelerators;
		information.hives = numOfHives;
		information.spires = numOfSpires;
		information.storedBiomass = biomass;
		information.totalBiomass = storageCapacity;
		information.income = income;
		information.upkeep = upkeep;
		information.hiveDudes = hiveDudes;
		information.spireDudes = spireDudes;
		information.hiveGrowth = hiveProduction;
		information.spireGrowth = spireProduction;
		information.popCap = hivePopCap + spirePopCap;
		information.underAttack = underAttack;
		information.SetFleets(fleetsAtStar);

		// Terraforming shows while a terraformer at the head of the queue is being built.
		if (productionQueue.Length > 0 && productionQueue[0].GetBuildingType() == HelperClasses.BuildingType.TERRAFORMER && productionQueue[0].CheckIsBuilding()) {
			information.terraforming = true;
			information.howTerraformed = productionQueue[0].GetBuildProportion();
		} else {
			information.terraforming = false;
		}
	}

	/// <summary>
	/// On: the star's circle in its owner's colour (the neutral colour of selfCircle while unowned)
	/// with alpha level / depth, and a line to each connected star not in allyNodes; those stars are
	/// returned. Off: the circle and the lines drawn are removed, and nothing is returned.
	/// </summary>
	public Transform[] LightUp (int level, int depth, bool on, Transform[] allyNodes) {
		if (!on) {
			lineControl.RemoveCircle(selfCircle);
			for (int i = 0; i < connectLines.Length; i++) {
				lineControl.RemoveLine(connectLines[i]);
			}
			connectLines = new HelperClasses.Line[0];
			return new Transform[0];
		}

		Color baseColour = owned ? owner.playerColour : selfCircle.colour;
		Color lightColour = new Color(baseColour.r, baseColour.g, baseColour.b, (float)level / (float)depth);
		lineControl.AddCircle(new HelperClasses.Circle(transform, lightColour));

		Transform[] connected = GetConnectedTransforms();
		Transform[] lit = new Transform[0];
		for (int i = 0; i < connected.Length; i++) {
			bool isAlly = false;
			for (int j = 0; j < allyNodes.Length; j++) {
				if (allyNodes[j] == connected[i]) {
					isAlly = true;
				}
			}
			if (isAlly) {
				continue;
			}

			Transform[] newLit = new Transform[lit.Length + 1];
			for (int k = 0; k < newLit.Length; k++) {
				if (k == lit.Length) {
					newLit[k] = connected[i];
				} else {
					newLit[k] = lit[k];
				}
			}
			lit = newLit;
		}

		// A line to each lit star, kept after the ones drawn before so that turning off removes all.
		HelperClasses.Line[] newLines = new HelperClasses.Line[connectLines.Length + lit.Length];
		for (int i = 0; i < newLines.Length; i++) {
			if (i < connectLines.Length) {
				newLines[i] = connectLines[i];
			} else {
				newLines[i] = new HelperClasses.Line(transform, lit[i - connectLines.Length], lightColour, lightColour);
				lineControl.AddLine(newLines[i]);
			}
		}
		connectLines = newLines;
		return lit;
	}
}
