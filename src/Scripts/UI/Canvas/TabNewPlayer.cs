/*
 * A side panel lets the local player accept or refuse a new player, showing the name, rank and a
 * countdown. Each answer hides that button's parent, shows the loading indicator and sends the
 * choice through gameModel, so SetGameModel must be called first. When the timer runs out, that
 * counts as accepting.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class TabNewPlayer : MonoBehaviour
{
	public Button ButtonAccept;
	public Button ButtonRefuse;
	public TMPro.TextMeshProUGUI PlayerName;
	public Timer timer;
	public RankUI rank;
	public GameObject loadingIndicator;
	private GameModel gameModel;
	void Awake()
	{
		ButtonAccept.onClick.AddListener (ButtonAcceptOnClick);
		ButtonRefuse.onClick.AddListener (ButtonRefuseOnClick);
		timer.onTimeIsUp += ButtonAcceptOnClick;
	}

	public void SetGameModel(GameModel value)
	{
		gameModel = value;
	}


	public void Show()
	{
		// Show restores only the refuse button's parent and clears the loading indicator, so the
		// panel is ready for the next request.
		ButtonRefuse.transform.parent.gameObject.SetActive (true);
		loadingIndicator.SetActive (false);
		transform.DOLocalMoveX (190, 0.5f, true).SetEase (Ease.OutQuart);
	}

	public void Hide()
	{
		// The panel slides out to x=771, where it was offscreen before Show moved it in to 190.
		transform.DOLocalMoveX (771, 0.5f, true).SetEase (Ease.InQuart);
		timer.Hide ();
	}

	public void SetPlayerName(string value)
	{
		PlayerName.text = KUtil.FixRTL(value);
	}

	private void ButtonAcceptOnClick()
	{
		ButtonAccept.transform.parent.gameObject.SetActive (false);
		loadingIndicator.SetActive (true);
		gameModel.sendApprove (true);
	}

	private void ButtonRefuseOnClick()
	{
		ButtonRefuse.transform.parent.gameObject.SetActive (false);
		loadingIndicator.SetActive (true);
		gameModel.sendApprove (false);
	}

	public void SetTurnTimer(int seconds)
	{
		timer.StartTimer (seconds);
	}

	public void SetPlayerRank(string rank, int points) {
		this.rank.SetRank (rank, points);
	}
}
