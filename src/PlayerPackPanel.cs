/*
 * Builds the market's pack list and buys a pack on click. Awake makes one element per shop pack,
 * sorted by DisplayOrder, and gives each element BuyPack as its buy callback. BuyPack checks the
 * player's currency and sends a buyPlayerPack script request carrying the pack id. On success it
 * raises OnPlayerPackPurchased and starts Reveal, which shows the pack's opening prefab for
 * m_revealTime seconds, then closes the market and opens the team tab.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MsgPack;
using Playground;
using UnityEngine;

// The player packs of the market. Buying one asks the server for the pack, whose players wait in
// the "currentPack" property; after the reveal the team tab opens, where the player selector shows
// them.
public class PlayerPackPanel : MonoBehaviour
{
	[SerializeField] private PlayerPackElement m_elementTemplate;
	[SerializeField] private Transform m_content;
	/// <summary>
	/// Seconds the opening animation stays up before it is destroyed and the team tab opens.
	/// </summary>
	[SerializeField] private float m_revealTime = 3f;

	private List<PlayerPackElement> m_elements = new List<PlayerPackElement>();

	public Action OnPlayerPackPurchased;

	public List<PlayerPackElement> PlayerPackElements { get { return m_elements; } }

	void Awake()
	{
		foreach (PlayerPack pack in GameData.Instance.ShopData.PlayerPacks.OrderBy(x => x.DisplayOrder))
		{
			PlayerPackElement element = Instantiate(m_elementTemplate);
			// Passing false keeps the template's local layout instead of its world position.
			element.transform.SetParent(m_content, false);
			element.gameObject.SetActive(true);
			element.Init(pack);
			element.OnBuyCallback = BuyPack;
			m_elements.Add(element);
		}
	}

	private void BuyPack(PlayerPackElement element)
	{
		PlayerPack pack = element.PlayerPackData;
		// Checked locally before any request, so a short balance only shows a popup and sends
		// nothing to the server.
		if (!User.Instance.Inventory.HasEnoughCurrency(pack.Currency.Type, pack.Price))
		{
			UIManager.Instance.ShowPopup("Not enough currency", "You don't have enough currency to buy this pack", Popup.Mode.Ok);
			return;
		}

		var requestParams = new MessagePackObjectDictionary();
		requestParams.Add("packId", pack.ID);
		// Input stays blocked until the server's callback, which turns it back on for both success
		// and failure.
		UIManager.Instance.EnableInput = false;
		Playground.App.Manager.LocalPlayer.ScriptRequest<MessagePackObjectDictionary, MessagePackObjectDictionary>("buyPlayerPack", requestParams, (type, results, err) =>
		{
			UIManager.Instance.EnableInput = true;
			if (err == Error.OK && results.GetSuccess())
			{
				if (OnPlayerPackPurchased != null)
					OnPlayerPackPurchased();
				StartCoroutine(Reveal(pack));
			}
			else
			{
				// When the transport reported OK, the server's own response text is shown;
				// otherwise the error code's name is shown.
				UIManager.Instance.ShowPopup("Error", err == Error.OK ? results.GetResponse() : err.ToString(), Popup.Mode.Ok);
			}
		});
	}

	private IEnumerator Reveal(PlayerPack pack)
	{
		GameObject reveal = Instantiate(pack.OpenAnimationPrefab);
		yield return new WaitForSeconds(m_revealTime);
		Destroy(reveal);

		MainMenu.Instance.HomePanel.ClosePlayerMarket();
		MainMenu.Instance.TogglePanel(NavBarTab.Team);
	}
}
