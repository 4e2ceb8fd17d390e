/*
 * Holds sprite references assigned in the inspector and exposes them through the static Instance
 * set in Awake. The sprites cover suits, room-info icons, cheating check icons, the default card
 * back and the default avatar. Readers should use Instance only after this object has woken, and a
 * later instance replaces the earlier one.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpritesStore : MonoBehaviour {

    public static SpritesStore Instance { get; set; }
    #region Ranks

    [Header("Ranks")]
    public Sprite Spades;
    public Sprite Hearts;
    public Sprite Clubs;
    public Sprite Diamonds;

    #endregion


    #region Room Info

    [Header("Room Info")]

    public Sprite IconLocked;
    public Sprite IconUnlocked;
    public Sprite IconCheating;
    public Sprite IconNoneCheating;
    public Sprite IconRanked;
    public Sprite IconFriendly;
    public Sprite IconInfinite;
    public Sprite Icon5Sec;
    public Sprite Icon10Sec;
    public Sprite Icon30Sec;
    public Sprite SoundEnabled;
    public Sprite SoundDisabled;

    #endregion

    #region General Icons
    [Header("General Icons")]
    public Sprite CheatingCheckInactive;
    public Sprite CheatingCheckActive;
    #endregion

    #region Cards
    [Header("Cards")]
    public Sprite DefaultCardback;
    #endregion

    #region Avatar
    [Header("Avatar")]
    public Sprite DefaultAvatar;
    #endregion

    private void Awake()
    {
        Instance = this;
    }
}
