/*
 * Main-menu step that walks the player through buying the starter pack and placing its players.
 * The player opens the market, buys the pack, adds the first card to the team by replacing a
 * highlighted player, confirms, then adds a second card to a reserve slot. Each stage shows an
 * arrow, limits input to one element through UIManager.InputTarget, and subscribes a handler that
 * removes itself before setting up the next stage. Begin picks the entry stage from the pending
 * players.
 */
using GameAnalyticsSDK.Events;
using SmartLocalization;
using UnityEngine;

public class TutorialPlayerPack : TutorialStep
{
    public TutorialPlayerPack() :
        base(TutorialStepId.PlayerPackPurchase, "MainMenu", TutorialStepId.StadiumUpgrade, TutorialStepId.LeagueGame2)
    {
    }

    public override void Begin()
    {
        base.Begin();
        // More than one pending player resumes at adding to the team, exactly one resumes at the
        // reserve stage, and none starts at the market.
        if (User.Instance.HasPendindPlayers)
        {
            if(User.Instance.GetPendingPlayers().Count > 1)
            {
                BeginAddPayers();
            }
            else
            {
                BeginAddPlayerToReserve();
            }
        }
        else
        {
            BeginBuyPack();
        }
    }

    private void BeginBuyPack()
    {
        GA_Design.NewEvent("Tutorial:33_PlayerMarketClick");
        TutorialManager.Instance.Dialog.ShowArrow(MainMenu.Instance.HomePanel.PlayerMarketButton.transform, Quaternion.identity);
        UIManager.Instance.InputTarget = MainMenu.Instance.HomePanel.PlayerMarketButton.GetComponent<RectTransform>();
        MainMenu.Instance.HomePanel.OnPlayerMarketOpened += OnPlayerMarketOpened;
    }

    private void OnPlayerMarketOpened()
    {
        GA_Design.NewEvent("Tutorial:34_ClickFreePack");
        MainMenu.Instance.HomePanel.OnPlayerMarketOpened -= OnPlayerMarketOpened;
        TutorialManager.Instance.ShowDialog(LanguageManager.Instance.GetTextValue("ID_TUTO_MARKET_1"), null, TutorialDialog.DialogPos.Bottom);
        var packElement = MainMenu.Instance.HomePanel.PlayerMarket.PlayerPackPanel.PlayerPackElements.Find(x => x.PlayerPackData.ID == "starter");
        TutorialManager.Instance.Dialog.ShowArrow(packElement.transform, Quaternion.identity);
        UIManager.Instance.InputTarget = packElement.GetComponent<RectTransform>();
        MainMenu.Instance.HomePanel.PlayerMarket.PlayerPackPanel.OnPlayerPackPurchased += OnPlayerPackPurchased;
        // The purchase only closes the dialog; the flow goes on when the player selector popup
        // shows.
        MainMenu.Instance.PlayerSelectorPopup.OnShow += OnPlayerSelectorPopupShow;
    }

    private void OnPlayerPackPurchased()
    {
        MainMenu.Instance.HomePanel.PlayerMarket.PlayerPackPanel.OnPlayerPackPurchased -= OnPlayerPackPurchased;
        TutorialManager.Instance.CloseDialog();
    }

    private void OnPlayerSelectorPopupShow()
    {
        MainMenu.Instance.PlayerSelectorPopup.OnShow -= OnPlayerSelectorPopupShow;
        BeginAddPayers();
    }

    private void BeginAddPayers()
    {
        GA_Design.NewEvent("Tutorial:35_AddPlayerToTeam");
        TutorialManager.Instance.ShowDialog(LanguageManager.Instance.GetTextValue("ID_TUTO_MARKET_2"), null, TutorialDialog.DialogPos.Center);
        TutorialManager.Instance.Dialog.ShowArrow(MainMenu.Instance.PlayerSelectorPopup.CurrentCardPanel.AddToTeamButton.transform, Quaternion.Euler(0, 0, 180));
        UIManager.Instance.InputTarget = MainMenu.Instance.PlayerSelectorPopup.CurrentCardPanel.AddToTeamButton.GetComponent<RectTransform>();
        MainMenu.Instance.PlayerSelectorPopup.OnAddPlayerToTeam += OnAddPlayerToTeam;
        // Highlights are switched off here; OnAddPlayerToTeam then highlights the one player to
        // replace.
        MainMenu.Instance.TeamPanel.MainPanel.EnableHighlights = false;
    }

    private void OnAddPlayerToTeam()
    {
        GA_Design.NewEvent("Tutorial:36_ClickReplacedPlayer");
        PlayerInstance playerToAdd = MainMenu.Instance.PlayerSelectorPopup.CurrentCardPanel.PlayerInstance;
        MainMenu.Instance.PlayerSelectorPopup.OnAddPlayerToTeam -= OnAddPlayerToTeam;
        TutorialManager.Instance.Dialog.HideDialog();
        // The replaced player is the first in the best-position list rated below the new one. For
        // a new player rated 70 against 75, 65 and 60, this picks the 65. If none is lower, one is
        // chosen at random with Random.Range, whose upper bound is excluded.
        var bestPositions = User.Instance.Team.GetBestPositions(playerToAdd.BestPositionsList);
        var sub = bestPositions.Find(
            x => x.TeamRating < playerToAdd.TeamRating);
        if (sub == null)
        {
            sub = bestPositions[Random.Range(0, bestPositions.Count)];
        }
        var tep = MainMenu.Instance.TeamPanel.MainPanel.HighlightPlayer(sub);
        TutorialManager.Instance.Dialog.ShowArrow(tep.transform, Quaternion.Euler(0, 0, 180));
        UIManager.Instance.InputTarget = tep.GetComponent<RectTransform>();
        // OnSubclicked removes itself from this element's m_onClick when called.
        tep.m_onClick += OnSubclicked;
    }

    private void OnSubclicked(TeamElementPlayer tep)
    {
        GA_Design.NewEvent("Tutorial:37_ConfirmPlayerTransfer");
        tep.m_onClick -= OnSubclicked;
        TutorialManager.Instance.Dialog.ShowArrow(MainMenu.Instance.TeamPanel.MainPanel.TeamElementAddPlayer.ConfirmButton.transform, Quaternion.Euler(0, 0, 180));
        UIManager.Instance.InputTarget = MainMenu.Instance.TeamPanel.MainPanel.TeamElementAddPlayer.ConfirmButton.GetComponent<RectTransform>();
        // TeamPanel here names the type, so this event is static, not tied to the panel instance.
        TeamPanel.OnPlayerAddedToTeam += OnPlayerAddedToTeam;
    }

    private void OnPlayerAddedToTeam(PlayerInstance pi)
    {
        TeamPanel.OnPlayerAddedToTeam -= OnPlayerAddedToTeam;
        BeginAddPlayerToReserve();
    }

    private void BeginAddPlayerToReserve()
    {
        GA_Design.NewEvent("Tutorial:38_Add2ndPlayertoTeam");
        MainMenu.Instance.TeamPanel.MainPanel.EnableHighlights = false;
        TutorialManager.Instance.ShowDialog(LanguageManager.Instance.GetTextValue("ID_TUTO_MARKET_3"), null, TutorialDialog.DialogPos.Center);
        TutorialManager.Instance.Dialog.ShowArrow(MainMenu.Instance.PlayerSelectorPopup.CurrentCardPanel.AddToTeamButton.transform, Quaternion.Euler(0, 0, 180));
        UIManager.Instance.InputTarget = MainMenu.Instance.PlayerSelectorPopup.CurrentCardPanel.AddToTeamButton.GetComponent<RectTransform>();
        MainMenu.Instance.PlayerSelectorPopup.OnAddPlayerToTeam+= OnAddPlayerToTeam2;
        // A vertical normalized position of 0 scrolls the team panel to its bottom; it is set
        // again once the card is added.
        MainMenu.Instance.TeamPanel.ScrollRect.verticalNormalizedPosition = 0;
    }

    private void OnAddPlayerToTeam2()
    {
        GA_Design.NewEvent("Tutorial:39_ClickReservesBox");
        MainMenu.Instance.TeamPanel.ScrollRect.verticalNormalizedPosition = 0;
        TutorialManager.Instance.Dialog.Hide();
        MainMenu.Instance.PlayerSelectorPopup.OnAddPlayerToTeam -= OnAddPlayerToTeam2;
        // The arrow and input go to the slot GetFreeSlot returns.
        var rp = MainMenu.Instance.TeamPanel.ReservePanel.GetFreeSlot();
        TutorialManager.Instance.Dialog.ShowArrow(rp.transform, Quaternion.Euler(0, 0, 180));
        UIManager.Instance.InputTarget = rp.GetComponent<RectTransform>();
        MainMenu.Instance.TeamPanel.ReservePanel.OnPlayerAddedToReserve += OnPlayerAddedToReserve;
    }

    private void OnPlayerAddedToReserve()
    {
        GA_Design.NewEvent("Tutorial:40_ClickLeagueButton");
        MainMenu.Instance.TeamPanel.ReservePanel.OnPlayerAddedToReserve -= OnPlayerAddedToReserve;
        // Returning to the home tab first lets LeagueGame2, started by CompleteCurrentStep in this
        // scene, point at the home panel's league button.
        MainMenu.Instance.TogglePanel(NavBarTab.Home);
        TutorialManager.Instance.CloseDialog();
        TutorialManager.Instance.CompleteCurrentStep();
    }
}
