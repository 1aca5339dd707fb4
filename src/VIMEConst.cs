/*
 * Holds the static level table, instruction orders, group resource names and colours, and parses
 * one level string into a VIME_LevelDescription. VIMECard is the plain state object for one card.
 * GroupResNames and GroupColors share the category index.
 */
using System;
using UnityEngine;

public static class VIMEConst
{
    // code of levels
    //  (0)drawnCardsOnDeck, (1)categoriesPerView, (2)numCardsAroundDeck, (3)hasColorFrame, (4)instrKind, (5)replaceCard, (6)deckStayAtError, (7)memorizeCardsUpfront, (8)secondChoiceCount, 
    //  (9)DownLevelNumErrors, (10)UpLevelNumErrors, (11)gamepointsPerCard
    public static readonly string[] Levels = new string[] {
        "04;2;04;1;0;0;1;0;0; 2; 0;02", "04;3;04;1;0;0;1;0;0; 2; 0;02", "04;4;04;1;0;0;1;0;0; 2; 0;02",
        "08;3;08;1;0;0;1;0;0; 4; 0;04", "08;4;08;1;0;0;1;0;0; 4; 0;04", "08;5;08;1;0;0;1;0;0; 4; 0;04",
        "08;4;14;1;0;0;1;0;0; 6; 1;04", "08;5;14;1;0;0;1;0;0; 6; 1;04", "08;6;14;1;0;0;1;0;0; 6; 1;04",
        "12;4;08;0;1;1;1;0;0; 4; 1;06", "12;5;08;0;1;1;1;0;0; 4; 1;06", "12;6;08;0;1;1;1;0;0; 4; 1;06",
        "12;5;14;0;1;1;1;0;0; 7; 2;06", "12;6;14;0;1;1;1;0;0; 7; 2;06", "12;7;14;0;1;1;1;0;0; 7; 2;06",
        "14;6;14;0;2;1;0;0;0; 7; 3;08", "14;7;14;0;2;1;0;0;0; 7; 3;08", "14;8;14;0;2;1;0;0;0; 7; 3;08",
        "14;6;14;0;3;1;0;1;4; 7; 4;10", "14;7;14;0;3;1;0;1;4; 7; 4;10", "14;8;14;0;3;1;0;1;4; 7; 4;10",
        "14;6;14;0;3;1;0;1;6; 7; 4;12", "14;7;14;0;3;1;0;1;6; 7; 4;12", "14;8;14;0;3;1;0;1;6; 7; 4;12",
    };

    /// <summary>
    /// Matches the 24 entries of Levels.
    /// </summary>
    public const int NUM_RESULT_LEVELS = 24;  // levels from 1 to 24

    public static readonly string INSTR_MARKER_START = "Instr";
    public static readonly string[] InstructionsTextOrder = new string[]
    {
        "01;02;03;04;06;08",
        "01;02;03;04;07",
        "01;02;03;05;07",
        "09;10;11;02;12;13;14;15;16",
    };

    /// <summary>
    /// Folder names under Sprites/VIME, loaded by category index in VIMECardScript; the order must
    /// match GroupColors and the group-name text.
    /// </summary>
    public static readonly string[] GroupResNames = new string[] {
        "animals", "bodycare", "clothes", "fruits", "furniture", "professions", "sports", "vehicles" 
    };

    /// <summary>
    /// Eight colours, one for each entry of GroupResNames at the same index.
    /// </summary>
    public static Color[] GroupColors = {
        Color.blue, Color.cyan, Color.magenta, Color.yellow,
        Color.green, Color.red, Color.gray, new Color(1.0f, 0.5f, 0.0f)
    };
}

public class VIME_LevelDescription
{
    public int numCardsOnDeck;
    public int numCategories;
    public int numCardsAroundDeck;
    public bool withFrame;
    public int instructionKind;
    public bool replaceCards;
    public bool deckStayAtError;
    public bool memorizeCardsUpfront;
    public int secondChoiceCount;
    public int levelDownErrors;
    public int levelUpErrors;
    public int gamepointsPerCard;

    // convert from string to levelDescription
    public VIME_LevelDescription(string s)
    {
        // Throws unless there are exactly 12 parts; Int32.Parse throws on a non-numeric part.
        // Flags are true for any value above 0.
        string[] levelParts = s.Split(';');
        if (levelParts.Length != 12)
            throw new ArgumentOutOfRangeException("VIME_LevelDescription hasn't 12 parts");
        numCardsOnDeck = Int32.Parse(levelParts[0]);
        numCategories = Int32.Parse(levelParts[1]);
        numCardsAroundDeck = Int32.Parse(levelParts[2]);
        withFrame = Int32.Parse(levelParts[3]) > 0;
        instructionKind = Int32.Parse(levelParts[4]);
        replaceCards = Int32.Parse(levelParts[5]) > 0;
        deckStayAtError = Int32.Parse(levelParts[6]) > 0;
        memorizeCardsUpfront = Int32.Parse(levelParts[7]) > 0;
        secondChoiceCount = Int32.Parse(levelParts[8]);
        levelDownErrors = Int32.Parse(levelParts[9]);
        levelUpErrors = Int32.Parse(levelParts[10]);
        gamepointsPerCard = Int32.Parse(levelParts[11]);
    }
}

public class VIMECard
{
    public enum CardState { deck, covered, rotating, visible, away, memorize, withButton };

    public CardState cardState;
    public int category;
    public int idxAtCategory;

    public VIMECard(int cat, int idx)
    {
        category = cat;
        idxAtCategory = idx;
        // Index -1 marks a deck (stack) card, which starts in state deck; any other index starts
        // covered.
        if (idxAtCategory == -1)
            cardState = CardState.deck;
        else
            cardState = CardState.covered;
    }

    /// <summary>
    /// Copies state, category and index from another card.
    /// </summary>
    public VIMECard(VIMECard other)
    {
        cardState = other.cardState;
        category = other.category;
        idxAtCategory = other.idxAtCategory;
    }
}
