using System;
using System.Collections.Generic;

/// <summary>
/// One stimulus: the cards that fly in, each with its images (indexes into the loaded sprites),
/// and the patient's reaction to it. An irrelevant stimulus must get no reaction.
/// </summary>
public class ALER_Stim
{
    public class Reaction
    {
        public bool wasFinished;
        /// <summary>
        /// Milliseconds from the stimulus being visible to the click; -1 for no click.
        /// </summary>
        public int reacTime = -1;
        public bool wasTooSlow;
        public bool wasMissing;
        public bool wasWrong;
        public int numReacInterstim;

        public bool ErrorReac { get { return wasTooSlow || wasMissing || wasWrong || numReacInterstim > 0; } }
    }

    public List<List<int>> spritesOnCard = new List<List<int>>();
    public bool isIrrelevant;
    public DateTime stimWasVisibleAt;
    public Reaction reaction = new Reaction();

    public int NumCards { get { return spritesOnCard.Count; } }
}
