/*
 * Supplies a fixed sequence of moves for automated test play when not connected to the live
 * server. init parses four embedded lists of eight moves into testSequence, and nextMove walks
 * through them in order, moving to the next list after each eight moves. The static flags and wait
 * times alongside are there for other code to read.
 */
using UnityEngine;
using LitJson;

public class GameplayTester : Singleton<GameplayTester>
{
    public static bool isTesting = false;
    public static bool isAutomatingEndOfRound = true;
    public static bool isAutomatingSun = true;

    public static float EndOfRoundWaitTime = 1.2f;
    public static float SunWaitTime = 1.0f;

    public GameplayTester()
    {
    }

    private static void init()
    {
        // On live servers, testing is switched off and testSequence stays empty.
        if (ServerFetcher.isLive)
        {
            isTesting = false;
            return;
        }

        JsonData data = JsonMapper.ToObject(jsontest);

        for (int i = 0; i < 4; i++)
        {
            // Keys "1" to "4" fill rows 0 to 3.
            string key = string.Empty + (i + 1);
            var moves = data[key]["moves"];
            for (int j = 0; j < 8; j++)
            {
                testSequence[i, j] = (string)moves[j];
            }
        }
    }

    private static string getMove(int dealer, int moveNum)
    {
        // init runs whenever initialized is false, before a move is read.
        if (!initialized)
            init();

        return testSequence[dealer, moveNum];
    }

    static string jsontest = @"{
    '1':
    {
            'moves': 
      [
        's7',
        's8',
        'sj',
        'ca',
        'dj',
        'c7',
        'h8',
        'hk'
      ]
}
    ,'2':
    {
      'moves': 
      [
        'dj',
        'ca',
        'hk',
        's7',
        'h8',
        'c7',
        's8',
        'sj'
      ]
    }
    
    ,'3':
    {
      'moves': 
      [
        'h8',
        'hk',
        's7',
        's8',
        'c7',
        'sj',
        'dj',
        'ca'
      ]
    }
    ,'4':
    {
      'moves': 
      [
      'ca',
      'hk',
      'h8',
      's7',
      's8',
      'sj',
      'c7',
      'dj'
      ]
    }
}";

    private static string[,] testSequence = new string[4, 8];
    private static bool initialized = false;

    static int moveNum = 0;
    /// <summary>
    /// Starts at row 2, the list under key "3".
    /// </summary>
    static int dealerIndex = 2;

    internal static string nextMove()
    {
        string move = getMove(dealerIndex, moveNum);

        moveNum++;
        if( moveNum == 8)
            dealerIndex = (dealerIndex + 1) % 4;
        
        moveNum %= 8;
        

        return move;
    }
}
