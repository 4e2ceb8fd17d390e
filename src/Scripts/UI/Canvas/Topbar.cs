/*
 * Header bar for the current room. Start drops the name and info containers from y=600 to 445 and
 * 435 after 0.5 s, then fills the name and status icons from Config.GetRoomInfo. The exit button
 * leaves at once unless the game marks the local player as a possible forfeiter, in which case a
 * forfeit warning is shown instead. ToggleSound flips the global mute and redraws the sound icon.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class Topbar : MonoBehaviour {

	public Image iconLock;
	public Image iconSpeed;
	public Image iconFriendly;
	public Image iconCheating;
	public Image iconSound;
	public TMPro.TextMeshProUGUI roomName;

	private Transform roomNameContainer;
	private Transform roomInfoContainer;

	// Use this for initialization
	void Start () {
		roomNameContainer = roomName.transform.parent.transform;
		roomInfoContainer = iconLock.transform.parent.transform;

		KUtil.MoveTo (roomNameContainer, "y", 600);
		KUtil.MoveTo (roomInfoContainer, "y", 600);

		roomNameContainer.DOLocalMoveY (445, 0.5f, true).SetEase (Ease.OutQuart).SetDelay (0.5f);
		roomInfoContainer.DOLocalMoveY (435, 0.5f, true).SetEase (Ease.OutQuart).SetDelay (0.5f);

		RoomInfo roomInfo = Config.GetRoomInfo();


		roomName.text = KUtil.FixRTL (roomInfo.GetName());

		iconLock.sprite = roomInfo.IsLocked() ? SpritesStore.Instance.IconLocked : SpritesStore.Instance.IconUnlocked;
		iconCheating.sprite = roomInfo.IsCheating() ? SpritesStore.Instance.IconCheating : SpritesStore.Instance.IconNoneCheating;
		iconFriendly.sprite = roomInfo.IsFriendly() ? SpritesStore.Instance.IconFriendly : SpritesStore.Instance.IconRanked;

		// Timeout codes 0, 1, 2 and 6 select the infinite, 5, 10 and 30 second sprites; any other
		// value keeps the previous sprite and only logs.
		switch (roomInfo.GetTimeout()) {
		case 0:
			iconSpeed.sprite =  SpritesStore.Instance.IconInfinite;
			break;
		case 1:
			iconSpeed.sprite =  SpritesStore.Instance.Icon5Sec;
			break;
		case 2:
			iconSpeed.sprite =  SpritesStore.Instance.Icon10Sec;
			break;
		case 6:
			iconSpeed.sprite =  SpritesStore.Instance.Icon30Sec;
			break;
		default:
			Debug.Log ("Unidentified room time");
			break;
		}

		// Icons are resized to their new sprites' native size because the choices differ; the
		// sound icon is not resized.
		iconLock.SetNativeSize ();
		iconSpeed.SetNativeSize ();
		iconCheating.SetNativeSize ();
		iconFriendly.SetNativeSize ();

		SetSoundView ();
	}

	void SetSoundView() {
		// An analytics event is tracked on every call, so the sound state is reported when the
		// room opens and again on each toggle.
		if (SoundManager.Mute) {
			iconSound.sprite = SpritesStore.Instance.SoundDisabled;
			KUtil.TrackEvent ("Room", "SoundDisabled");
		} else {
			iconSound.sprite = SpritesStore.Instance.SoundEnabled;
			KUtil.TrackEvent ("Room", "SoundEnabled");
		}
	}

	public void OnButtonExitClick() {
		if (!KGame.Instance.game.isPossibleForfeiter(KGame.Instance)) {
			KUtil.TrackEvent ("Game", "ExitWithoutForfeitingWindow");
			KGame.Instance.doExitGame ();
		} else {
			Popup.ShowForfeitingWarning (KGame.Instance);
		}
	}
		
	public void OnButtonReportClick() {
		KUtil.TrackEvent ("Game", "ReportClicked");
		Reports.Instance.Show ();
	}

	public void ToggleSound() {
		SoundManager.Mute = !SoundManager.Mute;
		SetSoundView ();
	}
}
