/*
 * A Unity UI panel that lays out a team's starting and bench players on a formation, draws colored
 * link lines between connected pitch positions, and runs the select, substitute and add-new-player
 * flows. Init builds one element per non-reserve player, parents it under a formation or bench
 * slot, then builds the link graph and refreshes the team stats. Tapping an element either opens
 * the player card or, in substitute mode, asks the Team to simulate or commit a change
 * asynchronously, with interaction locked until the callback returns. The fields
 * m_selectedElement, m_substituteMode, m_newPlayerToAdd and m_currentNewPlayerElement carry state
 * between these flows; ClearSubstituteMode and ClearPlayerAddition reset it. Most methods read
 * m_team, which only Init sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class TeamPanel : MonoBehaviour 
{
	public Action OnAddPlayerToTeam;
	public Action OnPlayerSwitched;
	/// <summary>
	/// Static, so it is shared by every panel; raised after a new player is committed to the team,
	/// with that player as the argument.
	/// </summary>
	public static Action<PlayerInstance> OnPlayerAddedToTeam;
	public Action OnPlayerSub;

	/// <summary>
	/// Picks the PlayerCardPanel mode the card popup opens in when a player is selected outside
	/// substitute mode.
	/// </summary>
	public enum EMode
	{
		Default,
		Visitor,
		Ingame,
	}

	#pragma warning disable 0649
	[SerializeField] private RectTransform m_playersContainer;
	[SerializeField] private RectTransform m_benchContainer;
	[SerializeField] private TeamElementPlayer m_elementPrefab;
	[SerializeField] private Text m_teamName;
	[SerializeField] private TeamElementStats m_teamMainStats;
	[SerializeField] private PlayerCardPopup m_playerCardPopup;
	[SerializeField] private GameObject m_loadingOverlay;
	[SerializeField] private GameObject m_linkGraph;
	[SerializeField] private Texture m_linkSprite;
	[SerializeField] private TeamElementAddPlayer m_addPlayerElement;
	[SerializeField] private Text m_buttonFormationText;
	[SerializeField] private Button m_buttonFormation;
	[SerializeField] private RectTransform m_formationsContainer;
	[SerializeField] private AudioSource m_playerSelectedAudio;
	#pragma warning restore 0649

	/// <summary>
	/// One element per non-reserve player, created by Init and later looked up by pitch position,
	/// instance reference or ID.
	/// </summary>
	private List<TeamElementPlayer> m_playerElements = new List<TeamElementPlayer>();
	/// <summary>
	/// Keyed by pitch position 1 to 11; each entry owns the lines drawn from that position to its
	/// connected positions.
	/// </summary>
	private Dictionary<int, PositionPlayerLink> m_positionPlayerLinks = new Dictionary<int, PositionPlayerLink>();

	/// <summary>
	/// The element whose card is shown, or the source player of a substitution; null when nothing
	/// is selected.
	/// </summary>
	private TeamElementPlayer m_selectedElement;

	/// <summary>
	/// Non-null while a player from the selector is being added; in that state element taps preview
	/// this player instead of swapping.
	/// </summary>
	private PlayerInstance m_newPlayerToAdd;
	/// <summary>
	/// The element currently previewing the new player, kept so the preview can be reverted before
	/// another element is tried.
	/// </summary>
	private TeamElementPlayer m_currentNewPlayerElement;

	private bool m_initialized = false;
	private bool m_substituteMode = false;
	/// <summary>
	/// Set to false while an asynchronous team call is pending so that taps, background clicks and
	/// cancels are ignored.
	/// </summary>
	private bool m_allowInteraction = true;
	private bool m_enableHighlights = true;
	private bool m_allowBackgroundClick = true;

	private Team m_team;
	private EMode m_mode;

	public TeamElementAddPlayer TeamElementAddPlayer {
		get { return m_addPlayerElement; }
	}

	public PlayerCardPopup PlayerCardPopup {
		get { return m_playerCardPopup; }
	}		

	public List<TeamElementPlayer> PlayerElements {
		get { return m_playerElements; }
	}

	public bool PlayerCardPopupLocked { get; set; }

	public bool EnableHighlights {
		get { return m_enableHighlights; }
		set { m_enableHighlights = value; }
	}

	public bool AllowBackgroundClick {
		get { return m_allowBackgroundClick; }
		set { m_allowBackgroundClick = value; }
	}
	
	public bool AllowInteraction {
		get { return m_allowInteraction; }
		set { m_allowInteraction = value; }
	}

	public bool HighlightAllPlayers { set {
			
			foreach(TeamElementPlayer element in m_playerElements)
				element.ShowHighlight = value;
		}
	}
		
	/// <summary>
	/// Main players are placed under the formation slot whose child index equals their
	/// PitchPosition, subs fill bench slots in the iteration order of the Players dictionary, and
	/// reserves get no element.
	/// </summary>
	public void Init(Team team, EMode mode = EMode.Default)
	{	
		m_mode = mode;

		m_playerCardPopup.OnSub += OnSubClicked;

		m_team = team;

		int benchIndex = 0;

		// The formation layout is the child whose name equals the formation ID.
		Transform formation = m_formationsContainer.Find(m_team.Formation.ID);

		foreach(PlayerInstance pi in m_team.Players.Values)
		{
			if(pi.IsReserve)
				continue;
			
			TeamElementPlayer element = Instantiate(m_elementPrefab) as TeamElementPlayer;

			if(pi.IsMain)
			{
                element.Init(pi, formation.GetChild(pi.PitchPosition) as RectTransform, OnElementSelected);
				element.ShowWarning(pi.PositionBoost);
			}
			else if(pi.IsSub)
			{
                element.Init(pi, m_benchContainer.GetChild(benchIndex++) as RectTransform, OnElementSelected);
            }
			
			m_playerElements.Add(element);
		}

		if(m_teamName != null)
		{
			// The label shows the user's name rather than a name read from the team.
			m_teamName.text = User.Instance.Name;
		}

		if(m_buttonFormationText != null)
		{
			m_buttonFormationText.text = m_team.Formation.Name;
		}
			
		// Must follow element creation, because the link graph finds elements by pitch position.
		CreateLinkGraph();

		UpdateTeamValues();

		m_initialized = true;
	}

	/// <summary>
	/// Leaves the panel in a neutral state on hide: substitute mode cleared and the player selector
	/// hidden.
	/// </summary>
	public void OnDisable()
	{
		ClearSubstituteMode();

		if(MainMenu.Instance != null && MainMenu.Instance.PlayerSelectorPopup != null)
		{
			MainMenu.Instance.PlayerSelectorPopup.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Rebuilds every link line: old lines are destroyed, then for each position 1 to 11 one line
	/// is created per connection returned by the formation.
	/// </summary>
	private void CreateLinkGraph()
	{
		foreach(PositionPlayerLink v in m_positionPlayerLinks.Values)
			foreach(PositionPlayerLink.Link l in v.linkElements)
				DestroyImmediate(l.lineRenderer.gameObject);

		m_positionPlayerLinks.Clear();
		
		Formation formation = m_team.Formation;

		for(int i = 1; i <= 11; i++)
		{
			TeamElementPlayer markerFrom = m_playerElements.Find(x => x.PlayerInstance.PitchPosition == i);
			PositionPlayerLink link = new PositionPlayerLink();
			link.playerElement = markerFrom;

			List<int> connections = formation.GetLinks(i);

			for(int j = 0; j < connections.Count; j++)
			{
				TeamElementPlayer markerTo = m_playerElements.Find(x => x.PlayerInstance.PitchPosition == connections[j]);
				// The connection index j is stored as the link index, so the line color is read
				// from the player's Links[j]; the order of GetLinks and Links must match.
				link.AddPlayerLink(markerTo, j, m_linkGraph.transform, m_linkSprite);
			}

			m_positionPlayerLinks.Add(i, link);
		}
	}

	public TeamElementPlayer HighlightPlayer(PlayerInstance pi)
	{
		TeamElementPlayer element = m_playerElements.Find(x => x.PlayerInstance == pi);
		element.ShowHighlight = true;

		return element;
	}

	/// <summary>
	/// Three cases: tapping the selected element again deselects it; in substitute mode a tap
	/// previews the new player there or swaps two players; otherwise the tapped element is selected
	/// and its card opened.
	/// </summary>
	public void OnElementSelected(TeamElementPlayer elementPlayer)
	{
		if(!m_allowInteraction)
			return;

		if(elementPlayer == m_selectedElement)
		{
			if(m_substituteMode)
			{
				ClearSubstituteMode();
			}
			else if(m_selectedElement != null)
			{
				m_selectedElement.ShowHighlight = false;
			}

			m_selectedElement = null;
			
			return;
		}	

		if(m_substituteMode)
		{
			if(m_newPlayerToAdd != null)
			{
				// Tapping the element already previewing the new player does nothing.
				if(elementPlayer == m_currentNewPlayerElement)
					return;

				AllowInteraction = false;
				SimulatePlayerChange(m_newPlayerToAdd, elementPlayer, () => 
					{ 
						AllowInteraction = true;

						if(OnPlayerSwitched != null)
							OnPlayerSwitched();
					} );
			}
			else if(elementPlayer.PlayerInstance.PitchPosition != m_selectedElement.PlayerInstance.PitchPosition)
			{
				AllowInteraction = false;
				ReplacePlayers(m_selectedElement, elementPlayer, m_newPlayerToAdd, (success) => 
					{ 
						AllowInteraction = true;
						ClearSubstituteMode();

						if(OnPlayerSub != null)
							OnPlayerSub();
					});
			}
		}
		else
		{
			if(m_selectedElement != null)
			{
				m_selectedElement.ShowHighlight = false;
			}
			
			m_selectedElement = elementPlayer;
			m_selectedElement.ShowHighlight = true;

			PlayerCardPanel.Mode mode = PlayerCardPanel.Mode.Default;

			switch(m_mode)
			{
				case EMode.Default:
					mode = PlayerCardPanel.Mode.TeamPlayer;
					break;

				case EMode.Ingame:
					mode = PlayerCardPanel.Mode.InGame;
					break;

				case EMode.Visitor:
					mode = PlayerCardPanel.Mode.Default;
					break;
			}

			// The selection sound plays before the card popup opens.
			m_playerSelectedAudio.Play();
			m_playerCardPopup.Show(m_selectedElement.PlayerInstance, mode);
		}
	}

	/// <summary>
	/// Handler for the card popup's sub button: enters substitute mode, dims the selected element
	/// to half alpha, blocks formation changes, highlights main players whose slot suits the
	/// selected player's best positions and hides the card. Needs m_selectedElement to be set.
	/// </summary>
	void OnSubClicked()
	{
		m_buttonFormation.interactable = false;

		m_substituteMode = true;
		m_selectedElement.GetComponent<CanvasGroup>().alpha = 0.5f;

		if(EnableHighlights)
		{	
			foreach(TeamElementPlayer element in m_playerElements)
			{
				if(element != m_selectedElement && element.PlayerInstance.IsMain &&
				   m_team.Formation.IsGoodPositionForPlayer(element.PlayerInstance.PitchPosition, m_selectedElement.PlayerInstance.BestPositionsList, false))
				{
					element.ShowSubstituteHighlight = true;
				}
			}
		}

		m_playerCardPopup.Hide();
	}
		
	/// <summary>
	/// On success the change is shown and the stats refreshed; on error a popup appears and
	/// onFinish still runs so the caller can unlock interaction.
	/// </summary>
	void SimulatePlayerChange(PlayerInstance playerIn, TeamElementPlayer elementPlayer, Action onFinish)
	{
		m_team.SimuatePlayerChange(playerIn, elementPlayer.PlayerInstance, elementPlayer.PlayerInstance.PitchPosition, (error) =>
		{
			if(error == null)
			{
				ProcessPlayerChange(playerIn, elementPlayer, onFinish);
				UpdateTeamValues();
			}
			else
			{
				UIManager.Instance.ShowPopup("Error", error, Popup.Mode.Ok);
				onFinish();
			}
		});
	}

	/// <summary>
	/// Reverts the previous preview element to the player held by the add-player element, stores
	/// the tapped element's player there, then switches the tapped element to playerIn. Its
	/// callback refreshes warnings and link colors for both elements before calling onFinish.
	/// CancelAddPlayer also uses it to undo a preview.
	/// </summary>
	private void ProcessPlayerChange(PlayerInstance playerIn, TeamElementPlayer elementPlayer, Action onFinish)
	{	
		m_allowInteraction = false;

		// Switch highlighted player back to original data if there is one
		if(m_currentNewPlayerElement != null)
		{
			// The reverted slot becomes a candidate again, so its substitute highlight comes back
			// if it suits the new player.
			if(m_addPlayerElement.CurrentPlayer.IsMain &&
					m_team.Formation.IsGoodPositionForPlayer(m_addPlayerElement.CurrentPlayer.PitchPosition, m_newPlayerToAdd.BestPositionsList, false))
			{
				m_currentNewPlayerElement.ShowSubstituteHighlight = true;
			}	

			m_currentNewPlayerElement.SwitchToPlayer(m_addPlayerElement.CurrentPlayer, null);
		}

		// Must come after the revert, which reads CurrentPlayer; from here the add-player element
		// holds the displaced player so it can be restored later.
		m_addPlayerElement.SetPlayer(elementPlayer.PlayerInstance);

		elementPlayer.SwitchToPlayer(playerIn, (result) => 
		{
			m_allowInteraction = true;

			// Check validity of previous elements
			if(m_currentNewPlayerElement != null && m_currentNewPlayerElement.PlayerInstance.IsMain)
			{
				m_currentNewPlayerElement.ShowWarning(m_currentNewPlayerElement.PlayerInstance.PositionBoost);

				// Update link graph
				PositionPlayerLink playerLink = m_positionPlayerLinks[m_currentNewPlayerElement.PlayerInstance.PitchPosition];
				playerLink.UpdateLink();

				// Update other links
				foreach(PositionPlayerLink.Link link in playerLink.linkElements)
				{
					// Each neighbour's line back to this element is recolored from the neighbour's
					// own Links entry.
					PositionPlayerLink otherLink = m_positionPlayerLinks[link.playerElement.PlayerInstance.PitchPosition];
					otherLink.UpdateOtherLink(m_currentNewPlayerElement);
				}
			}

			// Assign last changed player for logic purpose
			if(m_currentNewPlayerElement != elementPlayer)
			{
				m_currentNewPlayerElement = elementPlayer;
				m_currentNewPlayerElement.ShowSubstituteHighlight = false;
			}

			// Update current player
			if(elementPlayer.PlayerInstance.IsMain)
			{
				elementPlayer.ShowWarning(elementPlayer.PlayerInstance.PositionBoost);

				// Update link graph
				PositionPlayerLink playerLink = m_positionPlayerLinks[elementPlayer.PlayerInstance.PitchPosition];
				playerLink.UpdateLink();

				// Update other links
				foreach(PositionPlayerLink.Link link in playerLink.linkElements)
				{
					PositionPlayerLink otherLink = m_positionPlayerLinks[link.playerElement.PlayerInstance.PitchPosition];
					otherLink.UpdateOtherLink(elementPlayer);
				}
			}

			UpdateTeamValues();

			onFinish();
		});
	}

	/// <summary>
	/// Finds the element by matching the outgoing player's ID and loads the incoming player's data
	/// into it.
	/// </summary>
	public void SwapPlayer(PlayerInstance playerIn, PlayerInstance playerOut)
	{
		TeamElementPlayer teamElement = m_playerElements.Find(x => x.PlayerInstance.ID == playerOut.ID);
		teamElement.SetData(playerIn);
	}


    /// <summary>
    /// Adds straight away if the reserves are fewer than the user's player slots; otherwise asks to
    /// confirm replacing the displaced player. Example: 5 slots and 5 reserves gives no free slot,
    /// so the confirmation popup appears. Cancel unlocks interaction again.
    /// </summary>
    public void ValidateAddPlayer()
    {
		if(!m_allowInteraction)
			return;
		
		int playerSlots = User.Instance.PlayerSlots;
		
		List<PlayerInstance> benchPlayers = m_team.Players.Values.Where(p => p.IsReserve).ToList();
		bool hasReserveSlot = benchPlayers.Count < playerSlots;
		
		AllowInteraction = false;
		
		if(hasReserveSlot)
		{
			ProcessAddPlayer(hasReserveSlot);
		}
		else
		{
			string message = string.Format("Are you sure you want to replace {0} with {1} ?", m_addPlayerElement.CurrentPlayer.FullName, m_newPlayerToAdd.FullName);
            MainMenu.Instance.ShowPopup("Player Replacement", message, Popup.Mode.ConfirmCancel, (popup) =>
			    {
				    ProcessAddPlayer(hasReserveSlot);
                    popup.Hide();
			    },
			    (popup) =>
			   {
				    AllowInteraction = true;
                    popup.Hide();
			   });
		}
	}

    /// <summary>
    /// Commits the new player through the team at the new player's pitch position, replacing the
    /// displaced player held by the add-player element.
    /// </summary>
    private void ProcessAddPlayer(bool hasReserveSlot)
    {
	    m_team.SubstitutePlayer(m_newPlayerToAdd, m_newPlayerToAdd.PitchPosition, m_addPlayerElement.CurrentPlayer, hasReserveSlot, (error) =>
		{
			if(error == null)
			{
				// Copied first because ClearPlayerAddition sets m_newPlayerToAdd to null before
				// the event is raised.
				PlayerInstance newPlayer = m_newPlayerToAdd;
				
				UpdateTeamValues();
				ClearPlayerAddition();

				if(OnPlayerAddedToTeam != null)
					OnPlayerAddedToTeam(newPlayer);
			}
			else
			{
				UIManager.Instance.ShowPopup("Error", error, Popup.Mode.Ok);
				AllowInteraction = true;
			}
		});
    }

	/// <summary>
	/// Leaves the add flow, undoing AddPlayerToTeam's layout change (graph scale 0.8 and height 800
	/// go back to 1 and 990) and clearing the add state.
	/// </summary>
	public void ClearPlayerAddition()
	{
		ClearSubstituteMode();

		m_addPlayerElement.gameObject.SetActive(false);
	
		m_linkGraph.transform.localScale = new Vector3(1f, 1f, 1f);
		m_formationsContainer.sizeDelta = new Vector2(m_formationsContainer.sizeDelta.x, 990f);

		m_newPlayerToAdd = null;
		m_currentNewPlayerElement = null;

		AllowInteraction = true;
		m_buttonFormation.interactable = true;
	}

	/// <summary>
	/// Undoes only the current preview; the add flow itself stays open.
	/// </summary>
	public void ResetCurrentPlayer()
	{
		CancelAddPlayer(() => 
			{
			});
	}

	/// <summary>
	/// The team is asked to change formation only if a different one was chosen; the view is
	/// refreshed whatever the success flag says.
	/// </summary>
	public void OnFormationClicked()
	{
		UIManager.Instance.ShowFormationPopup(m_team, (popup) =>
		{
			popup.Hide();
			
			if(m_team.Formation.ID != popup.SelectedFormation)
			{
				m_team.ChangeFormation(popup.SelectedFormation, (succes) =>
				{
					RefreshFormation ();
				});
			}
			
		}, (popup) =>
		{
			popup.Hide();
		});
	}

	/// <summary>
	/// Reparents each element to its formation slot, or to the next bench slot when PitchPosition
	/// is 0, then refreshes stats and rebuilds the links, which read the new slot positions.
	/// </summary>
	public void RefreshFormation()
	{
		int benchIndex = 0;
		Transform formation = m_formationsContainer.Find(m_team.Formation.ID);

		foreach(TeamElementPlayer element in m_playerElements)
		{
			if(element.PlayerInstance.PitchPosition != 0)
			{
                element.transform.SetParent(formation.GetChild(element.PlayerInstance.PitchPosition), false);

                element.ShowWarning(element.PlayerInstance.PositionBoost);
			}
			else
			{
				element.transform.SetParent(m_benchContainer.GetChild(benchIndex++), false);

                element.ShowWarning(0);
			}

            // SetParent with false keeps the old local position, so it is reset to center the
            // element in its new slot.
            element.transform.localPosition = Vector3.zero;

			element.RefreshData();
		}

		m_buttonFormationText.text = m_team.Formation.Name;

		UpdateTeamValues();
		CreateLinkGraph();
	}

	/// <summary>
	/// Returns without calling onFinish while interaction is locked. With no preview active,
	/// onFinish runs at once; otherwise the team drops the change and the element is switched back
	/// to the displaced player first.
	/// </summary>
	private void CancelAddPlayer(Action onFinish)
	{
		if(!m_allowInteraction)
			return;
		
		if(m_currentNewPlayerElement == null)
		{
			onFinish();
			return;
		}
		
		m_team.CancelPlayerChange(m_currentNewPlayerElement.PlayerInstance);
		ProcessPlayerChange(m_addPlayerElement.CurrentPlayer, m_currentNewPlayerElement, () => 
		{
			m_addPlayerElement.Reset();
			m_currentNewPlayerElement = null;

			onFinish();
		});
	}

	/// <summary>
	/// Ignored while background clicks are disabled, while the player selector still has entries,
	/// or while interaction is locked.
	/// </summary>
	public void OnBackgroundClick()
	{
		if(!AllowBackgroundClick || (MainMenu.Instance != null && MainMenu.Instance.PlayerSelectorPopup != null && MainMenu.Instance.PlayerSelectorPopup.HasElements))
			return;
		
		if(!m_allowInteraction)
			return;

		if(m_selectedElement != null)
			m_selectedElement.ShowHighlight = false;

		if(m_substituteMode)
		{
			ClearSubstituteMode();
		}
	}
		
	/// <summary>
	/// Fully leaves the add flow after reverting any preview.
	/// </summary>
	public void CancelAddPlayer()
	{
		CancelAddPlayer(() => 
		{
			// Cleared before ClearSubstituteMode, which would otherwise remove this player from
			// the selector list, so the player stays selectable there.
			m_newPlayerToAdd = null;
			ClearSubstituteMode();

			m_addPlayerElement.gameObject.SetActive(false);
			
			m_linkGraph.transform.localScale = new Vector3(1f, 1f, 1f);
			m_formationsContainer.sizeDelta = new Vector2(m_formationsContainer.sizeDelta.x, 990f);
			m_buttonFormation.interactable = true;
		});
	}

	/// <summary>
	/// Skipped while the card is locked or the player selector is showing.
	/// </summary>
	public void HidePlayerStatsPanel()
	{
		if(PlayerCardPopupLocked || (MainMenu.Instance != null && MainMenu.Instance.PlayerSelectorPopup.gameObject.activeSelf))
			return;

		if(m_selectedElement != null)
			m_selectedElement.ShowSubstituteHighlight = false;

		m_selectedElement = null;

		if(m_playerCardPopup.gameObject.activeSelf)
		{
			m_playerCardPopup.Hide();
		}
	}

	/// <summary>
	/// Like OnSubClicked, but it does not touch the formation button, ignores EnableHighlights and
	/// leaves the card open.
	/// </summary>
	void OnSubClick()
	{
		m_substituteMode = true;
		m_selectedElement.GetComponent<CanvasGroup>().alpha = 0.5f;
		
		foreach(TeamElementPlayer element in m_playerElements)
		{
			if(element != m_selectedElement && element.PlayerInstance.IsMain &&
					m_team.Formation.IsGoodPositionForPlayer(element.PlayerInstance.PitchPosition, m_selectedElement.PlayerInstance.BestPositionsList, false))
			{
				element.ShowSubstituteHighlight = true;
			}
		}
	}
	
	/// <summary>
	/// Restores the selected element's alpha, drops all highlights and re-enables the formation
	/// button. If the selector still has entries it is shown again and the new player is removed
	/// from it; when that removal returns false, the nav and top bars are re-enabled.
	/// </summary>
	public void ClearSubstituteMode()
	{
		if(m_selectedElement != null)
		{
			m_selectedElement.GetComponent<CanvasGroup>().alpha = 1f;
			m_selectedElement.ShowHighlight = false;

			m_selectedElement = null;
		}
		
		m_substituteMode = false;
		
		foreach(TeamElementPlayer element in m_playerElements)
			element.ShowSubstituteHighlight = false;

		if(m_buttonFormation != null)
			m_buttonFormation.interactable = true;

		if(MainMenu.Instance != null && MainMenu.Instance.PlayerSelectorPopup != null && MainMenu.Instance.PlayerSelectorPopup.HasElements)
		{
			MainMenu.Instance.PlayerSelectorPopup.gameObject.SetActive(true);

			if(m_newPlayerToAdd != null)
			{
				if(!MainMenu.Instance.PlayerSelectorPopup.RemovePlayer(m_newPlayerToAdd))
				{
					MainMenu.Instance.EnableNavBar = true;
					MainMenu.Instance.EnableTopBar = true;
				}
			}

			m_newPlayerToAdd = null;
		}	
	}

	/// <summary>
	/// Commits through the team, then updates the view: with no new player the two elements trade
	/// players, otherwise destination shows the new player. Link colors around each affected main
	/// position are refreshed before onFinished(true); on error a popup appears and
	/// onFinished(false) runs.
	/// </summary>
	private void ReplacePlayers(TeamElementPlayer source, TeamElementPlayer destination, PlayerInstance newPlayer, Action<bool> onFinished)
	{
		PlayerInstance playerIn = newPlayer != null ? newPlayer : source.PlayerInstance;

		m_team.SubstitutePlayer(playerIn, destination.PlayerInstance.PitchPosition, destination.PlayerInstance, false, (error) =>
		{
			if(error == null)
			{
				if(newPlayer == null)
				{
			        PlayerInstance sourceData = source.PlayerInstance;
			        PlayerInstance destinationData = destination.PlayerInstance;
			        
			        // Captured before the switch calls, which change the instance each element
			        // holds.
			        int sourcePitchPosition = sourceData.PitchPosition;
			        int destinationPitchPosition = destinationData.PitchPosition;
			        
			        source.SwitchToPlayer(destination.PlayerInstance, null);
			        destination.SwitchToPlayer(sourceData, (result) => 
			        {
			            // Check validity of previous elements
			            if(sourceData.IsMain)
			            {
			                // Update link graph
			                PositionPlayerLink playerLink = m_positionPlayerLinks[sourcePitchPosition];
			                playerLink.UpdateLink();
			                
			                // Update other links
			                foreach(PositionPlayerLink.Link link in playerLink.linkElements)
			                {
			                    PositionPlayerLink otherLink = m_positionPlayerLinks[link.playerElement.PlayerInstance.PitchPosition];
			                    otherLink.UpdateOtherLink(destination);
			                }
			            }
			            
			            // Update current player
			            if(destinationData.IsMain)
			            {
			                // Update link graph
			                PositionPlayerLink playerLink = m_positionPlayerLinks[destinationPitchPosition];
			                playerLink.UpdateLink();
			                
			                // Update other links
			                foreach(PositionPlayerLink.Link link in playerLink.linkElements)
			                {
			                    PositionPlayerLink otherLink = m_positionPlayerLinks[link.playerElement.PlayerInstance.PitchPosition];
			                    otherLink.UpdateOtherLink(source);
			                }
			            }	
			            
			            UpdateTeamValues();

			            onFinished(true);
			        });
			        
			        source.ShowWarning(destination.PlayerInstance.PositionBoost);
			        destination.ShowWarning(sourceData.PositionBoost);	  
				}
				else
				{
					destination.SwitchToPlayer(newPlayer, (result) => 
						{
							if(destination.PlayerInstance.IsMain)
							{
								// Update link graph
								PositionPlayerLink playerLink = m_positionPlayerLinks[destination.PlayerInstance.PitchPosition];
								playerLink.UpdateLink();
								                
								// Update other links
								foreach(PositionPlayerLink.Link link in playerLink.linkElements)
								{
									PositionPlayerLink otherLink = m_positionPlayerLinks[link.playerElement.PlayerInstance.PitchPosition];
								    otherLink.UpdateOtherLink(destination);
								}
							}

							UpdateTeamValues();

							onFinished(true);							

							destination.ShowWarning(newPlayer.PositionBoost);  
						});
				}
			}
			else
			{
				UIManager.Instance.ShowPopup("Error", error, Popup.Mode.Ok);
				onFinished(false);
			}
		});
	}

	/// <summary>
	/// Enters the add flow: hides the selector, shows the add-player element, shrinks the link
	/// graph to 0.8 height and the container to 800 to make room, blocks formation changes and
	/// highlights main slots that suit the new player.
	/// </summary>
	public void AddPlayerToTeam(PlayerInstance pi)
	{
		m_substituteMode = true;

		m_newPlayerToAdd = pi;
		MainMenu.Instance.PlayerSelectorPopup.gameObject.SetActive(false);

		m_addPlayerElement.gameObject.SetActive(true);

		m_linkGraph.transform.localScale = new Vector3(1f, 0.8f, 1f);
		m_formationsContainer.sizeDelta = new Vector2(m_formationsContainer.sizeDelta.x, 800f);
		
		m_buttonFormation.interactable = false;

		m_addPlayerElement.Init(m_newPlayerToAdd);

		if(EnableHighlights)
		{
			foreach(TeamElementPlayer element in m_playerElements)
			{
				if(element.PlayerInstance.IsMain &&
					m_team.Formation.IsGoodPositionForPlayer(element.PlayerInstance.PitchPosition, m_newPlayerToAdd.BestPositionsList, false))
				{
					element.ShowSubstituteHighlight = true;
				}
			}
		}
		
		if(OnAddPlayerToTeam != null)
			OnAddPlayerToTeam();
	}

	/// <summary>
	/// On success the sold player leaves the selector list and substitute mode is cleared; the
	/// callback runs in both cases with the error or null.
	/// </summary>
	public void SellPlayer(PlayerInstance player, Action<string> callback)
    {		
		User.Instance.SellPlayer(player, (error) =>
		{
			if(error == null)
			{
				MainMenu.Instance.PlayerSelectorPopup.RemovePlayer(player);
				ClearSubstituteMode();
			}
			else
			{
				UIManager.Instance.ShowPopup("Error", error, Popup.Mode.Ok);
			}

			if(callback != null)
				callback(error);
		});
    }

	/// <summary>
	/// Upgradable players are refreshed on the team before the stats panel and every element read
	/// its values.
	/// </summary>
	public void UpdateTeamValues()
	{
        m_team.RefreshUpgradablePlayers();

        m_teamMainStats.SetTeamValues(m_team.Formation.Name, m_team.TeamRating, m_team.TeamLinksRating, m_team.Attack, m_team.Defense, null);

        foreach(var element in m_playerElements)
        {
            element.RefreshData();
        }
	}

	public void ShowChemistryPopup()
	{
	}

	/// <summary>
	/// One per pitch position: the element there and the lines from it to each connected element.
	/// </summary>
	private class PositionPlayerLink
	{
		public TeamElementPlayer playerElement;
		public List<Link> linkElements = new List<Link>();

		public class Link
		{
			public TeamElementPlayer playerElement;
			public UnityEngine.UI.Extensions.UILineRenderer lineRenderer;
			public int linkIndex;
		}

		/// <summary>
		/// Creates a zero-sized line object named after the two pitch positions, drawn between the
		/// local positions of the two elements' slots and colored by the chemistry color at this
		/// player's Links[index].
		/// </summary>
		public void AddPlayerLink(TeamElementPlayer other, int index, Transform container, Texture sprite)
		{
			GameObject go = new GameObject(string.Format("{0}-{1}", playerElement.PlayerInstance.PitchPosition, other.PlayerInstance.PitchPosition)); 
			go.AddComponent<RectTransform>();
			go.transform.SetParent(container, false);
			go.transform.localScale = Vector3.one;
			go.transform.localPosition = Vector3.zero;
			go.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
			UnityEngine.UI.Extensions.UILineRenderer lineRenderer = go.AddComponent<UnityEngine.UI.Extensions.UILineRenderer>();
			lineRenderer.texture = sprite;
			lineRenderer.color = Color.red;
			lineRenderer.LineThickness = 10;

			List<Vector2> linePoints = new List<Vector2>();
			linePoints.Add(playerElement.transform.parent.GetComponent<RectTransform>().localPosition);
			linePoints.Add(other.transform.parent.GetComponent<RectTransform>().localPosition);

            lineRenderer.Points = linePoints.ToArray();
            

            lineRenderer.color = GameData.Instance.m_chemistryColors[playerElement.PlayerInstance.Links[index]];

            Link link = new Link();
			link.playerElement = other;
			link.lineRenderer = lineRenderer;
            link.linkIndex = index;
			linkElements.Add(link);
		}

		public void UpdateLink()
		{
			List<int> links = playerElement.PlayerInstance.Links;

			for(int i = 0; i < links.Count; i++)
			{
				Link link = linkElements.Find(x => x.linkIndex == i);
				link.lineRenderer.color = GameData.Instance.m_chemistryColors[links[i]];

                link.playerElement.RefreshRating();
			}
		}

		/// <summary>
		/// Recolors only the line pointing at other, using this position's own Links value for that
		/// line.
		/// </summary>
		public void UpdateOtherLink(TeamElementPlayer other)
		{
			Link link = linkElements.Find(x => x.playerElement == other);
			link.lineRenderer.color = GameData.Instance.m_chemistryColors[playerElement.PlayerInstance.Links[link.linkIndex]];
		}
	}
}
