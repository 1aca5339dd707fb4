/*
 * Defines the task data for math and money exercises. VISEMathTask stores an operation and two
 * operands and derives the result and display text from them; its constructor adjusts operands so
 * that subtraction gives no negative result and division is exact. VISEMoneyTask splits an amount
 * into at most seven notes by taking each value of VISEConst.noteValues, in array order, as often
 * as it fits. It then randomly breaks notes into smaller ones to form an alternative set.
 */
using System.Collections.Generic;
using System.Linq;

public enum VISEMathOperation
{ // arithmetic operation for Mathematical Tasks
    VMAOadd,
    VMAOsub,
    VMAOmulti,
    VMAOdiv
};

public class VISEMathTask
{

    public VISEMathOperation operation;
    private int op1;
    private int op2;


    /// <summary>
    /// Worked out on every access; any operation not listed, including add, falls to the sum. The
    /// constructor ensures that division has a nonzero divisor and no remainder.
    /// </summary>
    public int mathResult => (operation switch
    {
        VISEMathOperation.VMAOsub => op1 - op2,
        VISEMathOperation.VMAOmulti => op1 * op2,
        VISEMathOperation.VMAOdiv => op1 / op2,
        _ => op1 + op2
    });

    public string sResult => mathResult.ToString();

    /// <summary>
    /// Shows multiplication as "x" and division as ":", for example "12:4".
    /// </summary>
    public string sTask
    {
        get
        {
            return(   operation switch{
                VISEMathOperation.VMAOsub => string.Format("{0}-{1}", op1, op2),
                VISEMathOperation.VMAOmulti => string.Format("{0}x{1}", op1, op2),
                VISEMathOperation.VMAOdiv => string.Format("{0}:{1}", op1, op2),
                _ => string.Format("{0}+{1}", op1, op2)
            });
        }
    }

    /// <summary>
    /// The operands may be replaced: 3-5 and also 5-5 become 0-0, 6:0 becomes 6:1, and 7:2 becomes
    /// 0:1. Add and multiply are kept as given.
    /// </summary>
    public VISEMathTask(VISEMathOperation aOperation, int aOp1, int aOp2)
    {

        operation = aOperation;
        op1 = aOp1;
        op2 = aOp2;          //Correct tasks only
        switch (operation)
        {
            case VISEMathOperation.VMAOsub:
                if (op1 <= op2)
                {
                    op1 = 0; // the reseult is 0
                    op2 = 0;
                }     //correct the tasks
                break;
            case VISEMathOperation.VMAOdiv:
                if (op2 == 0)
                {
                    op2 = 1; // to prevent division by 0
                }
                if (op1 % op2 != 0)
                {
                    op1 = 0;
                    op2 = 1; //correct the tasks
                }
                break;
        }
    }
}

public enum VISEMoneyOperation
{ // arithmetic operation for Mathematical Tasks
    VMOOadd, // not used
    VMOOsub,
    VMOOshowNotes,
    VMOOshowValue,
    VMOOshowAlternateNotes,
    VMOOshowWithAdd,
    VMOOshowWithSub,
    VMOOshowWithMulti,
    VMOOshowWithDiv
};


/// <summary>
/// Holds an amount with its note breakdown plus an optional second value and operation for derived
/// tasks. The constructor always sets operation to showNotes.
/// </summary>
public class VISEMoneyTask
{

    public int moneyValue;
    public List<int> bankNotes; // Bank note list created by a random
    public List<int> alternateBankNotes; // the list is created by the first task and then is not changed
    public VISEMoneyOperation operation;
    public int secondValue;

    /// <summary>
    /// Searches from the end, so it returns the last position of the note, or -1.
    /// </summary>
    private int indexOfNotes(int aNote)
    {
        for (int i = bankNotes.Count - 1; i >= 0; i--)
        {
            if (bankNotes[i] == aNote)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// The same backward search on the alternative list, so a split hits the last matching note.
    /// </summary>
    private int indexOfAlternateNotes(int aNote)
    {
        for (int i = alternateBankNotes.Count - 1; i >= 0; i--)
        {
            if (alternateBankNotes[i] == aNote)
            {
                return i;
            }
        }
        return -1;
    }


    /// <summary>
    /// A remainder is left when seven notes are used up or when no note value fits the rest. In
    /// that case the task is emptied below.
    /// </summary>
    public VISEMoneyTask(int aMoneyValue)
    {
        moneyValue = aMoneyValue;
        operation = VISEMoneyOperation.VMOOshowNotes;
        secondValue = 0;
        bankNotes = new List<int>();
        alternateBankNotes = new List<int>();
        int randomValue;
        // A non-positive amount yields value 0 and two empty lists; here alternateBankNotes stays
        // an empty list, not null.
        if (moneyValue <= 0) { moneyValue = 0; return; } // This case should never be used
        for (int i = 0; i < VISEConst.noteValues.Length; i++)
        {
            while (aMoneyValue >= VISEConst.noteValues[i] && bankNotes.Count < 7)
            {
                bankNotes.Add(VISEConst.noteValues[i]);
                alternateBankNotes.Add(VISEConst.noteValues[i]);
                aMoneyValue = aMoneyValue - VISEConst.noteValues[i];
                if (aMoneyValue == 0)
                {
                    break;
                }
            }
            if (aMoneyValue == 0 || bankNotes.Count == 7)
            {
                break;
            }
        }

        // An amount that cannot be reached exactly within seven notes becomes 0 with both lists
        // cleared.
        if (aMoneyValue != 0)
        {
            moneyValue = 0;
            bankNotes.Clear();
            alternateBankNotes.Clear();
            return;
        }
        // Up to 20 random split attempts, stopping early at seven notes. Splits into three notes
        // add two, so they need fewer than six notes to stay within seven. For example, [100] can
        // become [50,50] and then [10,20,20,50].
        int tries = 0;
        while (alternateBankNotes.Count < 7 && tries++ < 20)
        {
            randomValue = UnityEngine.Random.Range(0, 6);
            switch (randomValue)
            {
                case 0: // 100 -> 50+50
                    randomValue = indexOfAlternateNotes(100);
                    if (randomValue > -1)
                    {
                        // Removing and then inserting at the same index puts the new notes where
                        // the old one was; the final sort fixes the order.
                        alternateBankNotes.RemoveAt(randomValue);
                        alternateBankNotes.Insert(randomValue, 50);
                        alternateBankNotes.Insert(randomValue, 50);
                    }
                    break;
                case 1: // 50 -> 20+20+10
                    if (alternateBankNotes.Count < 6)
                    {
                        randomValue = indexOfAlternateNotes(50);
                        if (randomValue > -1)
                        {
                            alternateBankNotes.RemoveAt(randomValue);
                            alternateBankNotes.Insert(randomValue, 20);
                            alternateBankNotes.Insert(randomValue, 20);
                            alternateBankNotes.Insert(randomValue, 10);
                        }
                    }
                    break;
                case 2: // 20 -> 10+10
                    randomValue = indexOfAlternateNotes(20);
                    if (randomValue > -1)
                    {
                        alternateBankNotes.RemoveAt(randomValue);
                        alternateBankNotes.Insert(randomValue, 10);
                        alternateBankNotes.Insert(randomValue, 10);
                    }
                    break;
                case 3: // 10 -> 5+5
                    randomValue = indexOfAlternateNotes(10);
                    if (randomValue > -1)
                    {
                        alternateBankNotes.RemoveAt(randomValue);
                        alternateBankNotes.Insert(randomValue, 5);
                        alternateBankNotes.Insert(randomValue, 5);
                    }
                    break;
                case 4: // 5 -> 2+2+1
                    if (alternateBankNotes.Count < 6)
                    {
                        randomValue = indexOfAlternateNotes(5);
                        if (randomValue > -1)
                        {
                            alternateBankNotes.RemoveAt(randomValue);
                            alternateBankNotes.Insert(randomValue, 2);
                            alternateBankNotes.Insert(randomValue, 2);
                            alternateBankNotes.Insert(randomValue, 1);
                        }
                    }
                    break;
                case 5: // 2 -> 1+1
                    randomValue = indexOfAlternateNotes(2);
                    if (randomValue > -1)
                    {
                        alternateBankNotes.RemoveAt(randomValue);
                        alternateBankNotes.Insert(randomValue, 1);
                        alternateBankNotes.Insert(randomValue, 1);
                    }
                    break;
            }
        }
        // If no split happened (for example, amount 1 or all attempts missed), alternateBankNotes
        // is null, so users of this field must handle null.
        if (bankNotes.Count == alternateBankNotes.Count)
        {
            alternateBankNotes = null; // another re-arrangement of notes is not possible
            return;
        }
        alternateBankNotes.Sort((x, y) => y.CompareTo(x)); // sort the notes in descending order
    }


    /// <summary>
    /// Copies the fields but shares both list instances with other, so changing a list in one task
    /// changes it in the other.
    /// </summary>
    public VISEMoneyTask(VISEMoneyTask other)
    {
        moneyValue = other.moneyValue;
        operation = other.operation;
        secondValue = other.secondValue;
        bankNotes = other.bankNotes;
        alternateBankNotes = other.alternateBankNotes;

    }

}
