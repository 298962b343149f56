/*
 * Fills a league summary screen once in Start from User.Instance: league stats, the team's top
 * scorers and most-capped players, and a points ladder with the reached rung highlighted. When the
 * league has no PlayOffs object, the regular ladder is shown. It is built from the promotion
 * thresholds plus play-off, stay and relegation rungs. Otherwise the play-off view, with its own
 * two rungs, is shown instead. ShowRewards opens the rewards popup, which lists promotion rewards
 * in the same descending threshold order as the ladder.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class LeaguePanel : MonoBehaviour
{
	[SerializeField] private Text m_title;
	[SerializeField] private Text m_leagueName;
	[SerializeField] private Text m_points;
	[SerializeField] private Text m_gamesPlayed;
	[SerializeField] private Text m_gamesRemaining;
	[SerializeField] private Text m_history;
	[SerializeField] private Text m_goalsDiff;
	[SerializeField] private Text[] m_topGoalPlayers;
	[SerializeField] private Text[] m_topGoalValues;
	[SerializeField] private Text[] m_topGamesPlayers;
	[SerializeField] private Text[] m_topGamesValues;

	[SerializeField] private LeagueRankingElement[] m_leaguePoints;
	[SerializeField] private LeagueRankingElement m_leaguePlayOffsPoints;
	[SerializeField] private LeagueRankingElement m_leagueStayPoints;
	[SerializeField] private LeagueRankingElement m_leagueRelegationPoints;
	[SerializeField] private Sprite m_promoHighlight;
	[SerializeField] private LeagueRewardsPopup m_rewardPopup;

	[SerializeField] private Text m_playOffsPoints;
	[SerializeField] private Text m_playOffsGamesPlayed;
	
	[SerializeField] private LeagueRankingElement m_playOffsPromoPoints;
	[SerializeField] private LeagueRankingElement m_playOffsStayPoints;

	[SerializeField] private GameObject m_playOffsRanking;
	[SerializeField] private GameObject m_leagueRanking;

	[SerializeField] private Button m_playButton;

	//-----------------------------------------------------------
	public Button PlayButton
	{
		get{return m_playButton;}
	}

	//-----------------------------------------------------------
	// Use this for initialization
	void Start () 
	{
		m_leagueName.text = User.Instance.League.Name;
		m_points.text = User.Instance.League.Points.ToString();
		m_gamesPlayed.text = string.Format("{0}/{1}", User.Instance.League.PlayedGames, User.Instance.League.LeagueGames);
		m_gamesRemaining.text = (User.Instance.League.LeagueGames - User.Instance.League.PlayedGames).ToString();
		m_history.text = User.Instance.League.History;
		m_goalsDiff.text = string.Format("{0}/{1}", User.Instance.League.GoalsScored, User.Instance.League.GoalsConceded);
		// Ordering by the negated count sorts players from highest to lowest. The row loops below
		// assume the team has at least as many players as there are Text rows.
		var topGoals = (from entry in User.Instance.Team.Players orderby -entry.Value.GoalsScored select entry.Value).ToList();
		var topGames = (from entry in User.Instance.Team.Players orderby -entry.Value.GamesPlayed select entry.Value).ToList();

		for(int i=0;i<m_topGoalPlayers.Length;++i)
		{
			m_topGoalPlayers[i].text = topGoals[i].Name;
			m_topGoalValues[i].text = topGoals[i].GoalsScored.ToString();
		}

		for(int i=0;i<m_topGamesPlayers.Length;++i)
		{
			m_topGamesPlayers[i].text = topGames[i].Name;
			m_topGamesValues[i].text = topGames[i].GamesPlayed.ToString();
		}

		if(User.Instance.League.PlayOffs == null)
		{
			m_playOffsRanking.SetActive(false);
			m_leagueRanking.SetActive(true);

			var highestReached = 0;
			LeagueRankingElement posReached = null;
			// Thresholds are sorted highest first, so m_leaguePoints[0] is the top rung.
			// Promotions must hold at least m_leaguePoints.Length entries.
			var points = (from entry in User.Instance.League.Promotions orderby -entry.Value.minPoints select entry.Value.minPoints).ToList();

			for(int i=0;i<m_leaguePoints.Length;++i)
			{
				m_leaguePoints[i].Init(points[i]);
				// Keeps the highest threshold the points reach. Example: with thresholds 30, 20
				// and 10 and 25 points, 30 fails, 20 passes and is kept, and 10 is not above 20,
				// so the second rung is highlighted.
				if(User.Instance.League.Points >= points[i] && points[i] > highestReached)
				{
					highestReached = points[i];
					posReached = m_leaguePoints[i];
				}
			}

			m_leaguePlayOffsPoints.Init(User.Instance.League.PlayOffsData.minPoints);
			// Lower rungs are tried only when nothing above was reached, so one element is
			// highlighted. Falling through all of them selects the relegation rung.
			if(posReached == null && User.Instance.League.Points >= User.Instance.League.PlayOffsData.minPoints)
			{
				posReached = m_leaguePlayOffsPoints;
			}

			m_leagueStayPoints.Init(User.Instance.League.Relegation);
			if(posReached == null && User.Instance.League.Points >= User.Instance.League.Relegation)
			{
				posReached = m_leagueStayPoints;
			}

			if(posReached == null)
			{
				posReached = m_leagueRelegationPoints;
			}

			posReached.Highlight();
		}
		else
		{
			m_playOffsRanking.SetActive(true);
			m_leagueRanking.SetActive(false);
			var playOffs = User.Instance.League.PlayOffs;
			m_playOffsPoints.text = playOffs.Points.ToString();
			// Play-off progress is shown out of a fixed five games. 9 or more points highlights
			// the promotion rung; anything less highlights the stay rung.
			m_playOffsGamesPlayed.text = string.Format("{0}/5", playOffs.GamesPlayed);

			if(playOffs.Points  >= 9)
			{
				m_playOffsPromoPoints.Highlight();
			}
			else
			{
				m_playOffsStayPoints.Highlight();
			}
		}
	}

	//-----------------------------------------------------------
	public void ShowRewards()
	{
		m_rewardPopup.Show();
		// The handler is assigned rather than added, so repeated calls keep a single OK action
		// that just hides the popup.
		m_rewardPopup.OnOk = delegate() {
			m_rewardPopup.Hide();
		};
	}
}
