/*
 * One driver phrase row in the laboratory: it shows the phrase text, an optional audio preview
 * and, for locked phrases, a price with a buy button. Unlocked phrases can be toggled into
 * LabDetailsPanel.phrases, which is saved on each change. A purchase asks through ConfirmPanel,
 * sends the car id and phrase key to the server, records the phrase on the current car and
 * refreshes the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class LabDetailPhrase : MonoBehaviour
{
	public Toggle toggle;
	public Localization text;
	public Button playButton;
	public Button buyButton;

	public Image goldImage;
	public Image silverImage;
	public Text priceText;
	
	public AudioSource audioSource;

	private bool isOpen;

	Driver.Phrase phrase;
	public void Init(Driver.Phrase phrase, LabDetailsPhraseCategory category)
	{
		this.phrase = phrase;

		toggle.group = category.toggleGroup;
		
		text.SetPhrase(phrase.key);
		
		// Audio comes from Resources under "Speech/"; with no clip found the play button is
		// hidden.
		audioSource.clip = Resources.Load<AudioClip>("Speech/" + phrase.audio);			
		audioSource.loop = false;

		if (!audioSource.clip)
		{
			playButton.gameObject.SetActive(false);
		}

		// A phrase is open if the current car owns it or both prices are 0; && binds tighter than
		// ||, so free phrases are open without a purchase.
		if (Hangar.currentCarPurchases["phrases"].Contains(phrase.key) || 
		    (int)Laboratory.labPhrases[phrase.key]["g"] == 0 && (int)Laboratory.labPhrases[phrase.key]["s"] == 0)
		{
			isOpen = true;
			buyButton.gameObject.SetActive(false);
			if (LabDetailsPanel.phrases.Contains(phrase.key))
			{
				toggle.isOn = true;
			}
		}
		else
		{
			if (LabDetailsPanel.phrases.Contains(phrase.key))
			{
				// A locked phrase is dropped from the selected list, so it cannot stay selected;
				// this change is not saved here.
				LabDetailsPanel.phrases.Remove(phrase.key);	
			}
			toggle.interactable = false;
			// Only one price is shown: gold whenever it is non-zero, otherwise silver.
			if ((int)Laboratory.labPhrases[phrase.key]["g"] != 0)
			{
				goldImage.gameObject.SetActive(true);
				priceText.text = Laboratory.labPhrases[phrase.key]["g"].ToString();
			}
			else
			{
				silverImage.gameObject.SetActive(true);
				priceText.text = Laboratory.labPhrases[phrase.key]["s"].ToString();
			}
		}
	}
	
	public void Play()
	{
		audioSource.Play();
	}
	
	public void Check(bool state)
	{
		// The list is saved only when the state really changes, so duplicate keys never enter it.
		if (state)
		{
			if (!LabDetailsPanel.phrases.Contains(phrase.key))
			{
				LabDetailsPanel.phrases.Add(phrase.key);	
				LabDetailsPanel.SavePhrases();
			}
		}
		else
		{
			if (LabDetailsPanel.phrases.Contains(phrase.key))
			{
				LabDetailsPanel.phrases.Remove(phrase.key);
				LabDetailsPanel.SavePhrases();
			}
		}
	}
	
	public void Buy()
	{
		if (!isOpen)
		{
			int gold = (int)Laboratory.labPhrases[phrase.key]["g"];
			int silver = (int)Laboratory.labPhrases[phrase.key]["s"];
			
			if ((int)Core.user["gold"] < gold || (int)Core.user["silver"] < silver)
			{
				// The null is cast to pick the Action<bool> overload; the player sees an OK box
				// without amounts.
				ConfirmPanel.Show(Localization.Get("no_currency"), (System.Action<bool>)null);
				return;
			}
			
			ConfirmPanel.Show(Localization.Get("buy_phrase_confirm"), BuyConfirm, gold, silver);
		}
	}
	
	public void BuyConfirm(bool confirmed)
	{
		if (confirmed)
		{
			Gui.Loading();

            var sData = new JsonData();
            sData["car"] = Hangar.SelectedCarID;
		    sData["key"] = phrase.key;
            PHP.Request(PHPAction.BuyPhrase, sData, BuyCallback, false);
		}
	}
	
	private void BuyCallback(JsonData responce)
	{
		if (PHP.IsSuccess(responce))
		{
			// The purchase is recorded before the destroyed check so the car data stays correct
			// even if this row is gone.
			Hangar.currentCarPurchases["phrases"].Add(phrase.key);

            if (!this) return;

            LabDetailsPanel.Refresh();
		}

        // The loading overlay opened in BuyConfirm is closed here after a failed request or after
        // the refresh.
        Gui.Loading(false);
	}
}
