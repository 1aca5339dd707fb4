namespace EvnoRio
{
    public static class Consts
    {
        /// <summary>
        /// The order of the difficulty buttons; TIME uses it for its three areas.
        /// </summary>
        public enum Difficulty { Easy, Medium, Difficult }
    }
}
