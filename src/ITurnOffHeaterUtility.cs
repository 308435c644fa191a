namespace PrisaDex
{
    /// <summary>
    /// For services bound to one loop, which must call SetKey before use.
    /// </summary>
    internal interface IRequiresKey
    {
        #region Public Methods and Operators

        /// <summary>
        ///     Sets the loop accessKey.
        /// </summary>
        /// <param name="key">The loop accessKey.</param>
        void SetKey(string key);

        #endregion
    }

    public interface ITurnOffHeaterUtility
    {
        #region Public Methods and Operators

        /// <summary>
        ///     Turns off all heaters.
        /// </summary>
        void TurnOffAllHeaters();

        /// <summary>
        ///     Turns off the heater.
        /// </summary>
        /// <param name="accessKeyOrOutputChannel">The output channel.</param>
        void TurnOffHeater(string accessKeyOrOutputChannel = null);

        #endregion
    }
}
