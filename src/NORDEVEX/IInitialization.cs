namespace NORDEVEX
{
    /// <summary>
    /// A component that the game manager initialises in its Awake, in list order.
    /// </summary>
    public interface IInitialization
    {
        void Initialization();
    }
}
