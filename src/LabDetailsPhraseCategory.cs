/*
 * Fills one emotion group of the driver phrase picker. It creates one LabDetailPhrase for each of
 * the driver's phrases with that emotion that also exists in labPhrases. The group destroys itself
 * when it ends up empty, and switches on the first phrase when none starts selected.
 */
using UnityEngine;
using UnityEngine.UI;

public class LabDetailsPhraseCategory : MonoBehaviour
{
	public LabDetailPhrase phrasePrefab;
	public Localization title;
	public ToggleGroup toggleGroup;
	public Transform grid;

	public void Init(Driver driver, Driver.Emotion emotion)
	{
		title.SetPhrase(emotion.ToString());
		bool anyPhrase = false;
		bool anyChosen = false;
		LabDetailPhrase firstPhrase = null;
		foreach (Driver.Phrase driverPhrase in driver.driverPhrases)
		{
			if (driverPhrase.emotion == emotion && Laboratory.labPhrases.ContainsKey(driverPhrase.key))
			{
				LabDetailPhrase phrase = Utils.Instantiate<LabDetailPhrase>(phrasePrefab, grid, true, true, false);
				phrase.Init(driverPhrase, this);
				anyPhrase = true;
				if (phrase.toggle.isOn)
				{
					anyChosen = true;
				}
				if (!firstPhrase)
				{
					firstPhrase = phrase;
				}
			}
		}
		if (!anyPhrase)
		{
			Destroy(gameObject);
		}
		else if (!anyChosen && firstPhrase)
		{
			firstPhrase.toggle.isOn = true;
		}
	}
}
