using System;

namespace RPGCharacterAnims.Actions
{
    /// <summary>
    /// Interface to handle actions that define a Start and an End.
    /// </summary>
    public interface IActionHandler
    {
        /// <summary>
        /// Is this action able to start?
        /// </summary>
        bool CanStartAction(RPGCharacterController controller);

        /// <summary>
        /// Start this action.
        /// </summary>
        /// <param name="context">any action context</param>
        void StartAction(RPGCharacterController controller, object context);

        /// <summary>
        /// Add a callback for action started.
        /// </summary>
        void AddStartListener(Action callback);

        /// <summary>
        /// Remove a callback for action started.
        /// </summary>
        void RemoveStartListener(Action callback);

        /// <summary>
        /// Is this action currently active?
        /// </summary>
        bool IsActive();

        /// <summary>
        /// Is this action currently able to end.
        /// </summary>
        bool CanEndAction(RPGCharacterController controller);

        /// <summary>
        /// End this action.
        /// </summary>
        void EndAction(RPGCharacterController controller);

        /// <summary>
        /// Add a callback for action ended.
        /// </summary>
        void AddEndListener(Action callback);


        /// <summary>
        /// Remove a callback for action ended.
        /// </summary>
        void RemoveEndListener(Action callback);
    }
}
