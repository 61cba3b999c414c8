namespace GARVETOR
{
    /// <summary>
    /// Internal to this assembly, since no access modifier is declared.
    /// </summary>
    interface IGarvetorError
    {
        /// <summary>
        /// system error count up event
        /// </summary>
        /// <param name="errCode">system error code</param>
        void onError(int errCode);
    }
}
