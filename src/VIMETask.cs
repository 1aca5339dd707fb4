using HAExtensionMethods;
using System.Collections.Generic;
using UnityEngine;

public class VIMETask
{
    //List of Actual VIMECards on Grey Deck
    public List<VIMECard> deck;

    //List of Actual VIMECard that are displayed (InitialCards)
    public List<VIMECard> cards;

    /// <summary>
    /// contains a list of cards as primary image alternatives, to create second choice cards with
    /// </summary>
    public List<List<VIMECard>> secondChoice;

    /// <summary>
    /// Parallel to secondChoice: for each displayed position, the index of the alternative picked
    /// in that position's list, in range [0, secondChoiceCount).
    /// </summary>
    public List<int> secondChoiceIdx;

    private VIME_LevelDescription levelDescription;

    /// <summary>
    /// Builds one round. Order matters: deck first, then cards drawn from it, then the reshuffle
    /// until the first numCardsAroundDeck cards can match the deck, then second choices.
    /// </summary>
    public VIMETask() {

        int cat;

        cards = new List<VIMECard>();
        deck = new List<VIMECard>();
        levelDescription = VIMEDataSaver.instance.LevelDescription;

        // Generate a full deck of 8 Categories a 10 Elements
        for (cat = 0; cat < 8; cat++) {
            // Deck cards carry only a category, with index -1.
            deck.Add(new VIMECard(cat, -1));
        }
        // shuffle the Categories
        deck.MultiListShuffle();

        // shorten the dekk to number of preffered Categories
        deck.RemoveRange(0, 8 - levelDescription.numCategories);


        //Repeat a number of Cards to ensure, it is possible to have duplicate Categories in the final Cards
        for (int i = 0; i < (levelDescription.numCardsOnDeck - levelDescription.numCategories); ++i) {
            // Copies deck[i] for i from 0, so the first extra copies repeat the first shuffled
            // categories. Example: 3 categories and 5 deck cards add copies of deck[0] and
            // deck[1], giving 5 cards.
            deck.Add(new VIMECard(deck[i]));
        }
        //Shuffle the deck again
        deck.MultiListShuffle();

        //InitialCards randmly
        int maxCards = Mathf.Max(levelDescription.numCardsAroundDeck, levelDescription.numCardsOnDeck);
        // With maxCards larger than deck.Count, i % deck.Count wraps around, so categories repeat
        // across the displayed cards.
        for (int i = 0; i < maxCards; ++i) {

            //take one of the Deck-Cards as Basis
            VIMECard card = new VIMECard(deck[i % deck.Count]);

            // Cards beyond numCardsOnDeck become empty (category -1) and skip the image pick.
            if (VIMEDataSaver.instance.WITH_EMPTY_CARDS && i >= levelDescription.numCardsOnDeck)
                card.category = -1;
            else {
                // Retries until no earlier card has the same category and image index. This only
                // ends if fewer than 10 cards share a category.
                do {
                    //if Missing, Bestimmte Kategorien auswaehlen
                    card.idxAtCategory = Random.Range(0, 10);
                } while (this.CategorieAndIndexExists(card.category, card.idxAtCategory));
            }

            card.cardState = VIMECard.CardState.covered;
            cards.Add(card);

        }

        //---< Code zum Pruefen ob haeufiger passende Karten im Kreis dargestellt neu gemischt werden sollen

        cat = 0;

        // Reshuffles until CardsMatchingDeck holds. cat is reused here as the trial counter for
        // the log.
        do {
            cards.MultiListShuffle();
            ++cat;

        } while (!this.CardsMatchingDeck);

        Debug.Log(cat.ToString() + " trial(s) needed to find the correct order of cards");


        //>--- Code zum Pruefen ob haeufiger passende Karten im Kreis dargestellt neu gemischt werden sollen

        // for the second choice
        if (levelDescription.secondChoiceCount > 0) {
            secondChoice = new List<List<VIMECard>>();
            for (int position = 0; position < cards.Count; position++) {
                List<VIMECard> tempList = new List<VIMECard>();
                for (int posval = 0; posval < 10; posval++) {
                    if (cards[position].idxAtCategory != posval) {
                        VIMECard alternate = new VIMECard(cards[position].category, posval);
                        alternate.cardState = VIMECard.CardState.memorize;
                        tempList.Add(alternate);
                    }
                }
                tempList.MultiListShuffle();
                // Leaves secondChoiceCount alternatives out of the 9 that differ from the shown
                // image. This needs secondChoiceCount <= 9.
                tempList.RemoveRange(0, 9 - levelDescription.secondChoiceCount);
                secondChoice.Add(tempList);
            }

            // Redraws every index until no two positions offer the same image as their chosen
            // alternative.
            do {
                secondChoiceIdx = new List<int>();
                for (int i = 0; i < cards.Count; i++)
                    secondChoiceIdx.Add(Random.Range(0, levelDescription.secondChoiceCount));
            } while (this.SameImagesInSecondChoice());
        }
        else {
            secondChoice = null;
            secondChoiceIdx = null;

        }

    }

    /// <summary>
    /// True when each deck card can be paired with a distinct card of the same category among the
    /// first numCardsAroundDeck cards. Pairing removes the matched card, so duplicates need
    /// duplicates. With deck.Count &lt;= numCardsAroundDeck it is always true without checking.
    /// </summary>
    private bool CardsMatchingDeck {

        //prueft nach nicht aequivalenten Karten in den empfohlenen ersten 7 Karten
        //Da jeweils ein Doppelter Index auf dem deck eingefuegt wird. sind Karten immer da
        get {
            bool ret = true;
            // prueft ob die Anzahl der Karten im Deck groesser ist als die Tatsaechlichen Karten
            if (deck.Count > levelDescription.numCardsAroundDeck) {
                List<VIMECard> tempCards = new List<VIMECard>(cards);
                for (int i = 0; i < deck.Count; ++i) {
                    bool found = false;
                    // tempCards shrinks as matches are removed, so j must stay below its current
                    // count. This relies on the deck being smaller than the window.
                    for (int j = 0; j < levelDescription.numCardsAroundDeck; ++j) {
                        if (deck[i].category == tempCards[j].category) {
                            found = true;
                            tempCards.RemoveAt(j);
                            break;
                        }
                    }
                    if (!found) {
                        ret = false;
                        break;
                    }
                }
            }
            return ret;

        }
    }
    private bool CategorieAndIndexExists(int cat, int idx) {
        bool ret = false;
        if (this.cards != null) {
            foreach (VIMECard c in cards) {
                // Empty cards (category -1) never count as taken.
                if (c.category > -1 && c.category == cat && c.idxAtCategory == idx) {
                    ret = true;
                    break;
                }
            }
        }
        return ret;
    }
    private bool SameImagesInSecondChoice() {
        for (int i = 0; i < secondChoice.Count - 1; i++) {
            for (int j = i + 1; j < secondChoice.Count; j++) {
                VIMECard card1 = secondChoice[i][secondChoiceIdx[i]];
                VIMECard card2 = secondChoice[j][secondChoiceIdx[j]];
                if (card1.category == card2.category && card1.idxAtCategory == card2.idxAtCategory)
                    return true;
            }
        }
        return false;
    }


}
