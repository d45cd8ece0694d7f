using UnityEngine;

/// <summary>
/// Hands out star names. Each name is given once per instance; when the list runs out, the names
/// come round again with a numeral after them, so any number of stars can be named.
/// </summary>
public class StarNames {
	private string[] names = {
		"Achernar", "Aldebaran", "Altair", "Antares", "Arcturus", "Bellatrix", "Betelgeuse", "Canopus",
		"Capella", "Castor", "Deneb", "Denebola", "Diphda", "Electra", "Enif", "Fomalhaut",
		"Gacrux", "Hadar", "Hamal", "Izar", "Kochab", "Maia", "Markab", "Menkar",
		"Merak", "Mimosa", "Mintaka", "Mira", "Mirfak", "Nunki", "Polaris", "Pollux",
		"Procyon", "Rasalhague", "Regulus", "Rigel", "Sabik", "Sadr", "Saiph", "Schedar",
		"Shaula", "Sirius", "Spica", "Suhail", "Thuban", "Vega", "Wezen", "Zosma"
	};
	private string[] unused = new string[0];
	private int round = 0;

	public string GetUnusedName () {
		if (unused.Length == 0) {
			round++;
			unused = new string[names.Length];
			for (int i = 0; i < unused.Length; i++) {
				unused[i] = round == 1 ? names[i] : names[i] + " " + round;
			}
		}

		// Takes a random name out of the ones left.
		int pick = Random.Range(0, unused.Length);
		string name = unused[pick];
		string[] smaller = new string[unused.Length - 1];
		for (int i = 0; i < smaller.Length; i++) {
			if (i < pick) {
				smaller[i] = unused[i];
			} else {
				smaller[i] = unused[i + 1];
			}
		}
		unused = smaller;
		return name;
	}
}
