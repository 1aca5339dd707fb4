using System.Collections.Generic;

public static class ALERTrainingTasks
{
    /// <summary>
    /// Builds the stimuli of a level, the irrelevant ones last (the result shuffles them). Every
    /// six levels add a card (1 to 3) and every two levels an image per card (1 to 3). A relevant
    /// stimulus shows the target image (0) at one place; an irrelevant one shows only other images.
    /// </summary>
    public static List<ALER_Stim> BuildStimList(int level, int numStim, int numIrrelevant)
    {
        int numCards = 1 + level / 6;
        int spritesPerCard = 1 + (level % 6) / 2;
        var stimList = new List<ALER_Stim>();
        for (int s = 0; s < numStim; s++)
        {
            var stim = new ALER_Stim { isIrrelevant = s >= numStim - numIrrelevant };
            for (int c = 0; c < numCards; c++)
            {
                var sprites = new List<int>();
                for (int i = 0; i < spritesPerCard; i++)
                    sprites.Add(UnityEngine.Random.Range(1, ALERConst.NUM_STIM_SPRITES));
                stim.spritesOnCard.Add(sprites);
            }
            if (!stim.isIrrelevant)
                stim.spritesOnCard[UnityEngine.Random.Range(0, numCards)][UnityEngine.Random.Range(0, spritesPerCard)] = 0;
            stimList.Add(stim);
        }
        return stimList;
    }
}
