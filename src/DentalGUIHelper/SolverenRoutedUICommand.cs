/*
 * A RoutedUICommand that registers its own handling when it is constructed. It adds a class-level
 * command binding with the execute handler and an optional can-execute handler for ownerType
 * through CommandManager. When gestures are given, it also adds one class input binding for each
 * gesture, so the handlers and shortcuts apply to every instance of that type rather than to a
 * single element.
 */
using System.Windows.Input;

namespace DentalGUIHelper
{
    public class SolverenRoutedUICommand : RoutedUICommand
    {
        /// <summary>
        /// Passes null for the can-execute handler. This resolves to the overload without gestures,
        /// so no input bindings are added.
        /// </summary>
        public SolverenRoutedUICommand(string text, string name, System.Type ownerType,
            ExecutedRoutedEventHandler executedRoutedEventHandler)
            : this(text, name, ownerType, null, executedRoutedEventHandler)
        {
        }

        public SolverenRoutedUICommand(string text, string name, System.Type ownerType,
            CanExecuteRoutedEventHandler canExecuteRoutedEventHandler,
            ExecutedRoutedEventHandler executedRoutedEventHandler)
            : base(text, name, ownerType)
        {
            // An explicit null for the params argument arrives as a null array, and the null check
            // below then skips gesture registration.
            PrivateRegisterCommandHandler(ownerType, this, executedRoutedEventHandler,
                canExecuteRoutedEventHandler, null);
        }

        /// <summary>
        /// One method to handle all necessary details.
        /// </summary>
        public SolverenRoutedUICommand(string text, string name, System.Type ownerType,
            CanExecuteRoutedEventHandler canExecuteRoutedEventHandler,
            ExecutedRoutedEventHandler executedRoutedEventHandler, params InputGesture[] inputGestures)
            : base(text, name, ownerType)
        {
            // An empty gesture list arrives as an empty array, and the loop below then adds
            // nothing.
            PrivateRegisterCommandHandler(ownerType, this, executedRoutedEventHandler,
                canExecuteRoutedEventHandler, inputGestures);
        }


        /// <summary>
        /// Registration is class-wide on controlType. Each call adds bindings to CommandManager's
        /// class tables for that type instead of to one element.
        /// </summary>
        private void PrivateRegisterCommandHandler(System.Type controlType, RoutedCommand command,
            ExecutedRoutedEventHandler executedRoutedEventHandler,
            CanExecuteRoutedEventHandler canExecuteRoutedEventHandler,
            params InputGesture[] inputGestures)
        {
            //Here we register any command implementations.
            CommandManager.RegisterClassCommandBinding(controlType,
                new CommandBinding(command, executedRoutedEventHandler, canExecuteRoutedEventHandler));
            //If we have any input gestures
            if (inputGestures != null)
            {
                //we iterate through and add them to the element.
                for (var i = 0; i < inputGestures.Length; i++)
                {
                    CommandManager.RegisterClassInputBinding(controlType, new InputBinding(command, inputGestures[i]));
                }
            }
        }
    }
}
