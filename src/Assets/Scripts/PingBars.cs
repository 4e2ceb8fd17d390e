/*
 * Shows connection quality as one to five bars from SmartFox round-trip times. Awake subscribes
 * and sends the first benchmark. Each response updates a running average, maps it to a bar count
 * for SetBars, and schedules the next benchmark fifteen seconds later, so measurements continue
 * while the object lives.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;
using Debug = System.Diagnostics.Debug;
using Random = UnityEngine.Random;
using SmartFoxClientAPI;

public class PingBars : MonoBehaviour {
    public static PingBars Instance;
    public Image[] bars;
    private int barsCount;

    private int roundTripPings;
    private float roundTripAverageTime;

    void Awake()
    {
        Instance = this;

        SFSEvent.onRoundTripResponse += OnRoundTripResponse;
        Singleton<SmartFox>.Instance.client.RoundTripBench();
    }

    void OnDestroy()
    {
        SFSEvent.onRoundTripResponse -= OnRoundTripResponse;
    }

    public int GetBars()
    {
        return barsCount;
    }

    public void SetBars(int count)
    {
        // Counts outside 1 to 5 are clamped. bars must hold at least five images, and the first
        // two need a DOTweenAnimation for the alert.
        int tmpCount = Mathf.Clamp(count, 1, 5);
        barsCount = tmpCount;
        Color barsPrimary = Color.white;
        Color barsSecondary = new Color(1, 1, 1, 0.23f);

        // Both pulses are paused first, so a change from two bars to one stops the second bar's
        // pulse.
        StopAlert();

        if (tmpCount < 3)
        {
            barsPrimary = Color.red;
            StartAlert(tmpCount);
        }
        else if (tmpCount > 2 && tmpCount < 5)
            barsPrimary = Color.yellow;
        else
            barsPrimary = Color.green;
        
        for (int i = 0; i < 5; i++)
        {
            if (i + 1 <= tmpCount)
                bars[i].color = barsPrimary;
            else
                bars[i].color = barsSecondary;
        }
    }

    public void StartAlert(int count)
    {
        bars[0].GetComponent<DOTweenAnimation>().DOPlay();
        if (count > 1)
            bars[1].GetComponent<DOTweenAnimation>().DOPlay();
    }
    
    public void StopAlert()
    {
        bars[0].GetComponent<DOTweenAnimation>().DOPause();
        bars[1].GetComponent<DOTweenAnimation>().DOPause();
    }

    private void OnRoundTripResponse(int elapsed)
    {
        // Capping the sample count at 9 before averaging weights each new sample at one tenth once
        // ten have arrived. An average of 300 ms and a 1300 ms response give (9*300+1300)/10 = 400
        // ms, which is 4 bars.
        if (roundTripPings >= 10)
            roundTripPings = 9;

        roundTripAverageTime = (roundTripPings * roundTripAverageTime + elapsed) / (roundTripPings + 1);
        roundTripPings++;

        int barsCount;
        if (roundTripAverageTime > 1000)
            barsCount = 1;
        else if (roundTripAverageTime > 750)
            barsCount = 2;
        else if (roundTripAverageTime > 500)
            barsCount = 3;
        else if (roundTripAverageTime > 250)
            barsCount = 4;
        else
            barsCount = 5;
        PingBars.Instance.SetBars(barsCount);

        //start new test
        StartCoroutine(StartRoundTripTimer());
    }

    IEnumerator StartRoundTripTimer()
    {
        yield return new WaitForSeconds(15);
        Singleton<SmartFox>.Instance.client.RoundTripBench();
    }
}
