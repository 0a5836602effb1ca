namespace Oblanix.Entities
{
    /// <summary>
    /// > Represents a game entity which derives from valdetix.MonoBehaviourExtend. 
    ///     This could be an Animal, a Character, or a bookcase, anything else able to be executed by a given number of Actions.
    /// </summary>
    public abstract class Entity : valdetix.MonoBehaviourExtend
    {
        #region Constructor

        /// <summary>
        /// Generic Entity Constructor.
        /// </summary>
        protected Entity()
        {
        }

        #endregion
    }
}
