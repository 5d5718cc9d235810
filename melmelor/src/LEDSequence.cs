namespace melmelor
{
    /// <summary>
    /// Indicates Led sequence
    /// </summary>
    public class LEDSequence
    {
        /// <summary>
        /// Immutable flags; they are set only in the constructor.
        /// </summary>
        private bool redOn;
        private bool yellowOn;
        private bool orangeOn;
        private bool blueOn;
        
        /// <summary>
        /// LedSequence     
        /// </summary>
        /// <param name="redOn">enable red led</param>
        /// <param name="yellowOn">enable yellow led</param>
        /// <param name="orangeOn">enable orange led</param>
        /// <param name="blueOn">enable Blue led</param>
        public LEDSequence(bool redOn, bool yellowOn, bool orangeOn, bool blueOn)
        {
            this.redOn = redOn;
            this.yellowOn = yellowOn;
            this.orangeOn = orangeOn;
            this.blueOn = blueOn;
        }
        /// <returns>blue led flag</returns>
        public bool isBlueOn()
        {
            return this.blueOn;
        }
        /// <returns>yellow led flag</returns>
        public bool isYellowOn()
        {
            return this.yellowOn;
        }
        /// <returns>orange led flag</returns>
        public bool isOrangeOn()
        {
            return this.orangeOn;
        }
        /// <returns>red led flag</returns>
        public bool isRedOn()
        {
            return this.redOn;
        }
    }
}
