using System;
using System.Linq;
using GameHost;
using Playground.App;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	[Collection(ServerFixture.Name)]
	public class TutorialScratch : IDisposable
	{
		public TutorialScratch() { TestGame.Reset();  }
		public void Dispose() { TestGame.Stop(); }
		static int s_err;
		static void Log(string s)
		{
			string ex = string.Join("\n  ", EngineLoop.Exceptions.Skip(s_err).Select(e => e.GetType().Name + ": " + e.Message + " @ " + (e.StackTrace ?? "").Split('\n').FirstOrDefault(l => l.Contains("001_Playground"))));
			s_err = EngineLoop.Exceptions.Count;
			System.IO.File.AppendAllText("/tmp/tut/dbg.txt", s + " [tut=" + Manager.LocalPlayer.Property("tutorial", "") + " scene=" + SceneManager.GetActiveScene().name + " dialog=" + TutorialManager.Instance.Dialog.gameObject.activeSelf + " text=" + ((Text)typeof(TutorialDialog).GetField("m_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(TutorialManager.Instance.Dialog)).text + " pending=" + (User.Instance.HasPendindPlayers ? User.Instance.GetPendingPlayers().Count : 0) + " allow=" + (MainMenu.Instance != null ? MainMenu.Instance.TeamPanel.MainPanel.AllowInteraction.ToString() : "") + "]\n  " + ex + "\n");
		}

		[Fact]
		public void LeagueGame1()
		{
			s_err = 0;
			TestGame.StartAtMainMenu("LeagueGame1");
			EngineLoop.Run(5);
			Log("menu");
			MainMenu.Instance.HomePanel.OpenLeaguePanel();
			EngineLoop.Run(5);
			Log("league open");
			MainMenu.Instance.HomePanel.LeaguePanel.PlayButton.onClick.Invoke();
			ServerFixture.RunUntil(() => PrematchMenu.Instance != null);
			EngineLoop.Run(5);
			Log("prematch");
			CardSelectionPopup popup = PrematchMenu.Instance.CardSelectionPopup;
			popup.Open();
			EngineLoop.Run(5);
			Log("popup open, cards=" + string.Join(",", popup.Cards.Select(c => c.TacticalCard.ID)));
			CardElement star = popup.Cards.Find(x => x.TacticalCard.ID == "super_star1");
			star.OnClick();
			EngineLoop.Run(20);
			Log("star clicked");
			popup.CardInfoPanel.OnButtonClicked();
			EngineLoop.Run(5);
			Log("star used");
			for (int i = 0; i < 5; i++)
			{
				CardElement ce = popup.Cards.Find(x => x.gameObject.activeSelf);
				CardElement slot = popup.GetFirstFreeSlot();
				if (ce == null || slot == null) break;
				ce.OnBeginDrag(new PointerEventData(EventSystem.current));
				slot.OnDrop(new PointerEventData(EventSystem.current));
				ce.OnEndDrag(new PointerEventData(EventSystem.current));
				EngineLoop.Run(5);
				Log("dragged " + ce.TacticalCard.ID);
			}
			popup.ConfirmButton.onClick.Invoke();
			EngineLoop.Run(5);
			Log("confirmed");
			PrematchMenu.Instance.Kickoff();
			bool half = false, cont = false;
			EngineLoop.RunUntil(() =>
			{
				HalftimePopup hp = UnityEngine.Object.FindObjectOfType<HalftimePopup>();
				if (hp != null && !half) { half = true; hp.OnOkClicked(); }
				if (ResultsPanel.Instance != null && TutorialManager.Instance.Dialog.gameObject.activeSelf) cont = true;
				return cont;
			}, 60000);
			Log("results half=" + half + " cont=" + cont);
			ResultsPanel.Instance.GoBackToPrematch();
			ServerFixture.RunUntil(() => MainMenu.Instance != null);
			EngineLoop.Run(5);
			Log("back");
		}

		[Fact]
		public void Stadium()
		{
			s_err = 0;
			TestGame.StartAtMainMenu("StadiumUpgrade");
			EngineLoop.Run(5);
			Log("menu coins=" + User.Instance.Coins);
			HomePanel home = MainMenu.Instance.HomePanel;
			home.OpenStadiumPanel();
			EngineLoop.Run(5);
			Log("stadium open");
			home.StadiumPanel.Upgrade();
			EngineLoop.Run(5);
			Log("upgrade popup");
			home.StadiumPanel.BuildingUpgradePopup.Confirm();
			ServerFixture.RunUntil(() => User.Instance.Stadium.IsUpgrading);
			EngineLoop.Run(5);
			Log("upgrading " + User.Instance.Stadium.IsUpgrading);
			home.StadiumPanel.Upgrade();
			ServerFixture.RunUntil(() => User.Instance.Stadium.Level == 2);
			EngineLoop.Run(5);
			Log("level " + User.Instance.Stadium.Level);
			EngineLoop.Tap();
			ServerFixture.RunUntil(() => Manager.LocalPlayer.Property("tutorial", "") != "StadiumUpgrade");
			EngineLoop.Run(5);
			Log("tapped");
		}

		[Fact]
		public void Pack()
		{
			s_err = 0;
			TestGame.StartAtMainMenu("PlayerPackPurchase");
			EngineLoop.Run(5);
			Log("menu coins=" + User.Instance.Coins);
			HomePanel home = MainMenu.Instance.HomePanel;
			home.OpenPlayerMarket();
			EngineLoop.Run(5);
			Log("market");
			home.PlayerMarket.PlayerPackPanel.PlayerPackElements.First(e => e.PlayerPackData.ID == "starter").OnClick();
			ServerFixture.RunUntil(() => MainMenu.Instance.PlayerSelectorPopup.gameObject.activeSelf);
			Log("selector " + MainMenu.Instance.PlayerSelectorPopup.gameObject.activeSelf);
			PlayerSelectorPopup selector = MainMenu.Instance.PlayerSelectorPopup;
			TeamPanel teamPanel = MainMenu.Instance.TeamPanel.MainPanel;
			selector.CurrentCardPanel.OnAddToTeamClicked();
			EngineLoop.Run(5);
			TeamElementPlayer target = teamPanel.PlayerElements.FirstOrDefault(x => x.m_onClick != null && x.m_onClick.GetInvocationList().Length == 2);
			Log("highlighted: " + string.Join(",", teamPanel.PlayerElements.Where(x => x.ShowHighlight).Select(x => x.PlayerInstance.Name + "/" + (x.m_onClick == null ? 0 : x.m_onClick.GetInvocationList().Length))) + " enableHl=" + teamPanel.EnableHighlights);
			Log("add clicked, highlighted=" + (target != null));
			Func<string, object> F = n => typeof(TeamPanel).GetField(n, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(teamPanel);
			Log("state sub=" + F("m_substituteMode") + " new=" + F("m_newPlayerToAdd") + " sel=" + F("m_selectedElement") + " same=" + (F("m_selectedElement") == (object)target) + " onclick=" + (target.m_onClick == null ? 0 : target.m_onClick.GetInvocationList().Length));
			target.OnClicked();
			EngineLoop.Run(2);
			Log("after click allow=" + teamPanel.AllowInteraction);
			ServerFixture.RunUntil(() => teamPanel.AllowInteraction);
			EngineLoop.Run(5);
			Log("sub clicked " + target.PlayerInstance.Name + " first=" + selector.CurrentPlayer.Name);
			teamPanel.TeamElementAddPlayer.ConfirmButton.onClick.Invoke();
			ServerFixture.RunUntil(() => selector.CurrentPlayer == null || !selector.gameObject.activeSelf || true);
			EngineLoop.Run(60);
			Log("confirmed");
			selector.CurrentCardPanel.OnAddToTeamClicked();
			EngineLoop.Run(5);
			Log("add 2 clicked");
			MainMenu.Instance.TeamPanel.ReservePanel.GetFreeSlot().OnClick();
			ServerFixture.RunUntil(() => Manager.LocalPlayer.Property("tutorial", "") != "PlayerPackPurchase");
			EngineLoop.Run(5);
			Log("reserve clicked");
		}

		[Fact]
		public void League2()
		{
			s_err = 0;
			TestGame.StartAtMainMenu("LeagueGame2");
			EngineLoop.Run(5);
			Log("menu");
			MainMenu.Instance.HomePanel.OpenLeaguePanel();
			MainMenu.Instance.HomePanel.LeaguePanel.PlayButton.onClick.Invoke();
			ServerFixture.RunUntil(() => PrematchMenu.Instance != null);
			EngineLoop.Run(5);
			Log("prematch");
			PrematchMenu.Instance.Kickoff();
			bool half = false, cont = false;
			EngineLoop.RunUntil(() =>
			{
				HalftimePopup hp = UnityEngine.Object.FindObjectOfType<HalftimePopup>();
				if (hp != null && !half) { half = true; hp.OnOkClicked(); }
				if (ResultsPanel.Instance != null && TutorialManager.Instance.Dialog.gameObject.activeSelf) cont = true;
				return cont;
			}, 60000);
			Log("results half=" + half + " cont=" + cont + " panels=" + string.Join(",", UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Where(m => m is RewardPanel || m is LevelUpPanel || m is LeagueChangePanel).Select(m => m.GetType().Name + ":" + m.gameObject.activeInHierarchy)) + " goals=" + string.Join(";", MatchController.Instance.Goals.Select(g => g.team + "@" + g.minute)) + " xp=" + User.Instance.XP+ " goals=" + string.Join(";", MatchController.Instance.Goals.Select(g => g.team + "@" + g.minute)) + " handler=" + (ResultsPanel.Instance.OnContinueButtonEnable == null ? 0 : ResultsPanel.Instance.OnContinueButtonEnable.GetInvocationList().Length));
			ResultsPanel.Instance.GoBackToPrematch();
			ServerFixture.RunUntil(() => MainMenu.Instance != null);
			EngineLoop.Run(5);
			Log("back");
		}

		[Fact]
		public void Coach()
		{
			s_err = 0;
			TestGame.StartAtMainMenu("CoachUpgrade");
			EngineLoop.Run(5);
			Log("menu");
			HomePanel home = MainMenu.Instance.HomePanel;
			home.OpenCoachBuildingPanel();
			CoachBuildingPanel panel = home.CoachBuildingPanel;
			EngineLoop.Run(5);
			Log("open");
			panel.Upgrade();
			panel.BuildingUpgradePopup.Confirm();
			ServerFixture.RunUntil(() => User.Instance.CoachBuilding.IsUpgrading);
			EngineLoop.Run(5);
			Log("upgrading");
			panel.Upgrade();
			ServerFixture.RunUntil(() => User.Instance.CoachBuilding.IsBuilt);
			EngineLoop.Run(5);
			Log("built");
			panel.CoachToggle.isOn = true;
			EngineLoop.Run(5);
			Log("toggled");
			CoachElement ce = panel.CoachElements.Find(x => x.Coach.ID == "coach_mid");
			Log("ce expand handlers=" + (ce.OnExpand == null ? 0 : ce.OnExpand.GetInvocationList().Length));
			ce.UnlockCoach();
			ServerFixture.RunUntil(() => ce.Coach.IsUnlocked);
			EngineLoop.Run(5);
			Log("hired");
			SkillElement se = ce.Skills.Find(x => x.Skill.Currency == Currency.coins);
			se.LearnSkill();
			ServerFixture.RunUntil(() => se.Skill.IsLearning || se.Skill.IsLearned);
			EngineLoop.Run(5);
			Log("learning " + se.Skill.IsLearned);
			if (!se.Skill.IsLearned) { se.LearnSkill(); ServerFixture.RunUntil(() => se.Skill.IsLearned); }
			EngineLoop.Run(5);
			Log("learned " + se.Skill.IsLearned);
			EngineLoop.Tap();
			ServerFixture.RunUntil(() => Manager.LocalPlayer.Property("tutorial", "") != "CoachUpgrade");
			EngineLoop.Run(5);
			Log("tapped");
		}

		[Fact]
		public void Freebag()
		{
			s_err = 0;
			TestGame.StartAtMainMenu("Freebag");
			EngineLoop.Run(5);
			Log("menu bags=" + User.Instance.Inventory.FreeBagsCount);
			HomePanel home = MainMenu.Instance.HomePanel;
			home.FreeBagButton.GetComponent<HomeFreeBagElement>().OpenFreeBag();
			EngineLoop.Run(300);
			Log("opened");
			EngineLoop.Tap();
			ServerFixture.RunUntil(() => Manager.LocalPlayer.Property("tutorial", "") != "Freebag");
			EngineLoop.Run(5);
			Log("tapped");
		}
	}
}
