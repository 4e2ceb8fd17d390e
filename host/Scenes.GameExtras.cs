// 05 Game, the table's other parts: the Sawa claim and board, the catch tabs and cheating board, the gifts panel and each
// seat's gifts showcase, the share button, the owner/moderator controls, the ping bars and the room's chat.
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void GameExtras(GameObject canvas)
    {
        SawaPanel(canvas);
        CatchPanel(canvas);
        GiftsPanel(canvas);

        ShareGame share = Child(canvas, "ShareButton", typeof(Button), typeof(ShareGame)).GetComponent<ShareGame>();
        Engine.Fill(share);
        Label(share.buttonContent, "Text", "Share");
        Label(share.loadingIndicator, "Text", "...");
        share.loadingIndicator.SetActive(false);

        ModControlsPopup mod = Popup<ModControlsPopup>(canvas);
        Label(mod.KickButton.gameObject, "Text", "Kick");
        Label(mod.ForceForfeitButton.gameObject, "Text", "Force forfeit");
        Label(mod.ForceExitButton.gameObject, "Text", "Force exit");
        Label(mod.BanFromRoomButton.gameObject, "Text", "Ban from room");
        Label(mod.BanFromGameLobbyButton.gameObject, "Text", "Ban from lobby");
        Label(mod.CloseButton.gameObject, "Text", "Close");

        PingBars ping = Add<PingBars>(canvas);
        ping.bars = new Image[5];
        Engine.Fill(ping);
        foreach (Image bar in ping.bars)
        {
            bar.sprite = Sprite.Placeholder("PingBar");
            bar.gameObject.AddComponent<DOTweenAnimation>();
        }

        Add<ChatBox>(canvas);
    }

    // The Sawa button; the claim panel (OK only on layer 1, the explanations on layers 2 and 3), which slides up from below the
    // screen; the board of a challenged Sawa. The button and the board stand on the canvas, outside the sliding panel.
    static void SawaPanel(GameObject canvas)
    {
        SawaButtons sawa = Add<SawaButtons>(canvas);
        sawa.SawaCheatingBoard = Child(canvas, "SawaCheatingBoard").transform;
        sawa.players = CheatingBoxes(sawa.SawaCheatingBoard.gameObject, "Player", BoxType.PlayerHand, 4, 8);
        sawa.SawaButton = Add<Button>(canvas, "SawaButton");
        Engine.Fill(sawa);
        Label(sawa.SawaButton.gameObject, "Text", "Sawa");
        Label(sawa.OKButton.gameObject, "Text", "OK");
        Label(sawa.CancelButton.gameObject, "Text", "Cancel");
        Label(sawa.Layer1.gameObject, "Text", "Claim all the remaining tricks?");
        Label(sawa.Layer2.gameObject, "Text", "Sawa can be claimed with 4 cards or fewer.");
        Label(sawa.Layer3.gameObject, "Text", "Sawa is for subscribers only.");
        foreach (Transform layer in new[] { sawa.Layer1, sawa.Layer2, sawa.Layer3 }) layer.gameObject.SetActive(false);
        sawa.OKButton.gameObject.SetActive(false);
        foreach (Component part in new Component[] { sawa.CheatingType, sawa.CatcherName, sawa.Timer, sawa.CheatingClose })
            part.transform.SetParent(sawa.SawaCheatingBoard, false);
        Label(sawa.CheatingClose.gameObject, "Text", "Close");
        sawa.Timer.gameObject.SetActive(false);
    }

    // The catch button, the Sun and Hokom tabs of catch modes, and the cheating board: 8 tricks, 4 hands, Submit and Close.
    static void CatchPanel(GameObject canvas)
    {
        CatchButtons c = Add<CatchButtons>(canvas);
        c.CheatingBoard = Child(c.gameObject, "CheatingBoard").transform;
        c.eatings = CheatingBoxes(c.CheatingBoard.gameObject, "Eating", BoxType.Eating, 8, 4);
        c.players = CheatingBoxes(c.CheatingBoard.gameObject, "Player", BoxType.PlayerHand, 4, 8);
        Engine.Fill(c);
        Label(c.CatchButton.gameObject, "Text", "Catch");
        CatchMode(c.TabSun, c.SunWrongSawa, "Wrong Sawa");
        CatchMode(c.TabSun, c.SunCut, "Cut");
        CatchMode(c.TabHokom, c.HokomWrongSawa, "Wrong Sawa");
        CatchMode(c.TabHokom, c.HokomCut, "Cut");
        CatchMode(c.TabHokom, c.HokomHkmcut, "Hokom cut");
        CatchMode(c.TabHokom, c.HokomDouble, "Double");
        CatchMode(c.TabHokom, c.HokomUp, "Up");
        c.TabSun.gameObject.SetActive(false);
        c.TabHokom.gameObject.SetActive(false);
        c.timer.gameObject.SetActive(false);
        foreach (Component part in new Component[] { c.CheatingType, c.CatcherName, c.CheatingSubmit, c.CheatingClose })
            part.transform.SetParent(c.CheatingBoard, false);
        Label(c.CheatingSubmit.gameObject, "Text", "Submit");
        Label(c.CheatingClose.gameObject, "Text", "Close");
        c.CheatingBoard.gameObject.SetActive(false);
    }

    static void CatchMode(Transform tab, Button mode, string text)
    {
        mode.transform.SetParent(tab, false);
        Label(mode.gameObject, "Text", text);
    }

    // Boxes of cards on a cheating board; each card is a button with its check mark as first child.
    static List<CheatingBox> CheatingBoxes(GameObject board, string name, BoxType type, int count, int cards)
    {
        List<CheatingBox> boxes = new List<CheatingBox>();
        for (int i = 0; i < count; i++)
        {
            CheatingBox box = Add<CheatingBox>(board, name + (i + 1));
            box.boxType = type;
            box.index = i;
            box.cardsSprites = new Image[cards];
            Engine.Fill(box);
            for (int j = 0; j < cards; j++)
            {
                Add<Image>(box.cardsSprites[j].gameObject, "Check");
                box.cardsSprites[j].gameObject.AddComponent<Button>();
                box.cardsSprites[j].gameObject.SetActive(false);
            }
            boxes.Add(box);
        }
        return boxes;
    }

    // The gifts panel, below the screen until a seat's gifts button slides it up (a button per store gift, from a prefab);
    // each seat's showcase of 3 slots.
    static void GiftsPanel(GameObject canvas)
    {
        GiftsController gifts = Add<GiftsController>(canvas);
        gifts.transform.position = new Vector3(0, -900, -400);
        GameObject gift = Child(canvas, "Gift", typeof(Button), typeof(GiftUIElement));
        GiftUIElement element = gift.GetComponent<GiftUIElement>();
        Engine.Fill(element);
        element.highlight.SetActive(false);
        gift.GetComponent<Button>().onClick.AddListener(element.OnClick);
        gifts.GiftUIElementPrefab = Engine.MakePrefab(gift);
        Engine.Fill(gifts);
        Pressing(gifts.SendButton.gameObject, "Send", gifts.Send);
        Pressing(gifts.SendForAllButton.gameObject, "Send to all", gifts.SendForAll);
        Button close = Add<Button>(gifts.gameObject, "CloseButton");
        Pressing(close.gameObject, "Close", gifts.Hide);
        gifts.broadcastMessage.transform.SetParent(gifts.broadcastMessageBox.transform, false);

        foreach (Player player in canvas.GetComponentInChildren<KGame>().players)
        {
            Userbox box = player.GetComponent<Userbox>();
            Label(box.giftsButton.gameObject, "Text", "Gifts");
            GiftsShowcase showcase = box.giftsShowcase;
            showcase.Slots = new GameObject[3];
            for (int i = 0; i < 3; i++) showcase.Slots[i] = Child(showcase.gameObject, "Gift " + (i + 1));
            showcase.GiftPrefab.AddComponent<Image>();
            showcase.GiftPrefab.AddComponent<ParticleSystem>();
            Engine.MakePrefab(showcase.GiftPrefab);
        }
    }
}
