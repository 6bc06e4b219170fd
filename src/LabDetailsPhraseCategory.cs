using System;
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
		bool flag = false;
		bool flag2 = false;
		LabDetailPhrase labDetailPhrase = null;
		foreach (Driver.Phrase driverPhrase in driver.driverPhrases)
		{
			if (driverPhrase.emotion == emotion && Laboratory.labPhrases.ContainsKey(driverPhrase.key))
			{
				LabDetailPhrase labDetailPhrase2 = Utils.Instantiate<LabDetailPhrase>(phrasePrefab, grid, true, true, false);
				labDetailPhrase2.Init(driverPhrase, this);
				flag = true;
				if (labDetailPhrase2.toggle.isOn)
				{
					flag2 = true;
				}
				if (!labDetailPhrase)
				{
					labDetailPhrase = labDetailPhrase2;
				}
			}
		}
		if (!flag)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
		else if (!flag2 && (bool)labDetailPhrase)
		{
			labDetailPhrase.toggle.isOn = true;
		}
	}
}
