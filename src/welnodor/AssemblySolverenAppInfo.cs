namespace welnodor
{
    using System;

    /// <summary>
    /// assembly attribute to be included in each welnodor customer branded assembly
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = true)]
    public class AssemblySolverenAppInfo
        : System.Attribute
    {
        #region field(s)

        private string _str;

        #endregion

        /// <summary>
        /// default constructor
        /// </summary>
        public AssemblySolverenAppInfo()
        {
            this._str = null;
            this._flags = 0;
        }

        /// <summary>
        /// initializing constructor
        /// </summary>
        /// <param name="text">custom text</param>
        /// <param name="flags">flags</param>
        public AssemblySolverenAppInfo(string text, ulong flags)
        {
            this._str = text;
            this._flags = flags;
        }

        #region property

        public string Name
        {
            get { return this._str; }
        }

        private ulong _flags;
        public ulong Flags
        {
            get { return this._flags; }
        }

        #endregion

        /// <summary>
        /// no text representation is provided
        /// </summary>
        /// <returns>null</returns>
        public override string ToString()
        {
            return null;
        }
    }
}
