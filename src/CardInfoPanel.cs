/*
 * Shows a popup with one tactical card's details, scaling in and out with DOTween. Setup fills
 * every text and the rarity colours and then branches on Mode. Inventory calls RefreshData for the
 * upgrade button and bonus, while Prematch reveals the use button. Clicks on the panel button are
 * passed on through OnButtonClickedCallback. ShowCraftEffect redraws the upgrade state after an
 * upgrade, and Close scales the panel to zero and deactivates it.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using SmartLocalization;
using DG.Tweening;
using System;

public class CardInfoPanel : MonoBehaviour
{
    [SerializeField] private BaseCardElement m_cardElement;
    [SerializeField] private Image m_header;
    [SerializeField] private Text m_title;
    [SerializeField] private Text m_level;
    [SerializeField] private Text m_description;
    [SerializeField] private Text m_rarity;
    [SerializeField] private Text m_type;
    [SerializeField] private Text m_effectiveness;
    [SerializeField] private Text m_effectivenessBonus;
    [SerializeField] private Text m_outCome;
    [SerializeField] private Text m_dependsOn;
    [SerializeField] private Text m_playersAffected;
    [SerializeField] private Text m_formations;
    [SerializeField] private Transform m_panel;
    [SerializeField] private List<Image> m_coloredImages;
    [SerializeField] private Button m_button;
    [SerializeField] private Button m_buttonUse;
    [SerializeField] private Text m_craftButtonText;
    [SerializeField] private GameObject m_craftEffect;
    [SerializeField] private CardUpgradePanel m_upgradePanel;

    private Mode m_mode;

    /// <summary>
    /// Set only by Setup. RefreshData and ShowCraftEffect read it through TacticalCard, so Setup
    /// has to run before either of them.
    /// </summary>
    private TacticalCard m_tacticalCard;
    public TacticalCard TacticalCard
    {
        get { return m_tacticalCard; }
    }

    public Button Button
    {
        get { return m_button; }
    }

    public Action OnButtonClickedCallback;
    public Action OnShow;

    public enum Mode
    {
        Inventory,
        Prematch
    }
    
    public void Setup(TacticalCard card, Mode mode)
    {
        m_mode = mode;
        m_tacticalCard = card;

        m_header.color = card.RarityColor;
        m_cardElement.Init(card);

        m_title.text = card.Name;
        m_level.text = string.Format(LanguageManager.Instance.GetTextValue("ID_BUILDING_LEVEL"), card.Level);

        m_description.text = card.Description;

        m_rarity.text = card.CardRarity.Data.Name;
        m_dependsOn.text = card.DependsOn;
        m_formations.text = card.Formations;
        m_type.text = card.Type;
        m_outCome.text = card.Outcome;
        // Efficiency is a fraction, so 0.25 shows as "25 %". In Inventory mode RefreshData then
        // rewrites it without the space.
        m_effectiveness.text = (card.Efficiency * 100).ToString() + " %";
        m_playersAffected.text = card.PlayersAffected;
       
        foreach (Image image in m_coloredImages)
        {
            image.color = card.RarityColor;
        }

        // Activated before the tween so the panel is visible while it scales up.
        gameObject.SetActive(true);

        switch (mode)
        {
            case Mode.Inventory:
                RefreshData();
                break;
            case Mode.Prematch:
                // Only Prematch mode turns the use button on here.
                m_buttonUse.gameObject.SetActive(true);
                break;
        }

        // Scales from zero to full size over 0.25 s with OutCirc easing. OnShow fires once the
        // scale-in finishes.
        m_panel.localScale = Vector3.zero;
        var tweener = m_panel.DOScale(1, 0.25f);
        tweener.SetAutoKill();
        tweener.SetEase(Ease.OutCirc).OnComplete(() => {
            if (OnShow != null)
                OnShow();
        });
    }

    private void RefreshData()
    {
        m_cardElement.RefreshData();
        
        m_level.text = string.Format(LanguageManager.Instance.GetTextValue("ID_BUILDING_LEVEL"), TacticalCard.Level);
        m_effectiveness.text = (TacticalCard.Efficiency * 100).ToString() + "%";

        if (TacticalCard.MaxLevel == false)
        {
            m_button.gameObject.SetActive(true);

            string buttonText = LanguageManager.Instance.GetTextValue("ID_UPGRADE_LEVEL");
            buttonText = string.Format(buttonText, TacticalCard.Level + 1);
            m_button.GetComponentInChildren<Text>().text = buttonText;

            var price = TacticalCard.UpgradePrice;
            var hasEnoughCoins = User.Instance.Inventory.HasEnoughCurrency(Currency.coins, price);

            m_craftButtonText.text = price.ToString();
            // The upgrade button is shown only once enough copies are owned, and it is clickable
            // only if coins also suffice. Example: Count 5 with UpgradeQuantity 10 hides it; Count
            // 10 shows it.
            m_button.gameObject.SetActive(TacticalCard.Count >= TacticalCard.UpgradeQuantity);
            m_button.interactable = TacticalCard.Count >= TacticalCard.UpgradeQuantity && hasEnoughCoins;
            m_effectivenessBonus.gameObject.SetActive(m_button.gameObject.activeSelf);
            m_craftButtonText.color = hasEnoughCoins ? Color.white : Color.red;
            // This call leaves the bonus visible whenever the card is below max level, whatever
            // the call just before set.
            m_effectivenessBonus.gameObject.SetActive(true);
            // Example: Efficiency 0.25 and NextLevelEfficiency 0.30 give 0.05 × 100 = 5, so the
            // bonus reads "+5%".
            m_effectivenessBonus.text = string.Format("+{0}%", Mathf.RoundToInt(((TacticalCard.NextLevelEfficiency - TacticalCard.Efficiency)*100)));

        }
        else
        {
            m_button.gameObject.SetActive(false);
            m_effectivenessBonus.gameObject.SetActive(false);
        }
    }

    public void Close()
    {
        // SetAutoKill kills the tween when it completes, so the OnKill callback deactivates the
        // panel once it has shrunk to zero.
        var tweener = m_panel.DOScale(0, 0.25f);
        tweener.SetAutoKill();
        tweener.OnKill(() => {
            gameObject.SetActive(false);
        });
        tweener.SetEase(Ease.InCirc);
    }

    public void OnButtonClicked()
    {
        if (OnButtonClickedCallback != null)
            OnButtonClickedCallback();
    }

    public void ShowCraftEffect()
    {
        // Runs after an upgrade. RefreshData redraws the new level, and the branch below sets the
        // button again for the next upgrade.
        m_upgradePanel.Init(TacticalCard);
        RefreshData();

        if (TacticalCard.MaxLevel)
        {
            m_button.gameObject.SetActive(false);
        }
        else
        {
            float currentEfficiency = TacticalCard.NextLevelEfficiency;

            var price = TacticalCard.UpgradePrice;
            var hasEnoughCoins = User.Instance.Inventory.HasEnoughCurrency(Currency.coins, price);

            m_craftButtonText.text = price.ToString();
            m_button.gameObject.SetActive(TacticalCard.Count >= TacticalCard.UpgradeQuantity && !TacticalCard.MaxLevel);
            m_button.interactable = TacticalCard.Count >= TacticalCard.UpgradeQuantity && hasEnoughCoins;
            m_craftButtonText.color = hasEnoughCoins ? Color.white : Color.red;
        }
    }
}
