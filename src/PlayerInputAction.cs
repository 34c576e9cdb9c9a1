/*
 * Builds the player's input actions in code rather than from an asset: seven keyboard buttons and
 * a Move axis, none of which reports input until Enable turns each one on through Player.
 */
using UnityEngine.InputSystem;

/// <summary>
/// 输入动作（Input System 生成类，只有 Player）
/// </summary>
public class PlayerInputAction
{
    public PlayerActions Player { get; } = new PlayerActions();

    public void Enable()
    {
        Player.Enable();
    }

    public class PlayerActions
    {
        /// <summary>
        /// Left and Right share their keys with Move, so pressing A both presses Left and drives
        /// Move to -1.
        /// </summary>
        public InputAction Left { get; } = Button("Left", "a", "leftArrow");
        public InputAction Right { get; } = Button("Right", "d", "rightArrow");
        public InputAction Submit { get; } = Button("Submit", "enter", "space");
        public InputAction Back { get; } = Button("Back", "escape");
        public InputAction Restart { get; } = Button("Restart", "r");
        public InputAction SprayW { get; } = Button("SprayW", "w");
        public InputAction SprayS { get; } = Button("SprayS", "s");
        public InputAction Move { get; } = Axis("Move");

        public void Enable()
        {
            // All eight actions are listed here; an action added above stays off unless it is
            // added to this list too.
            foreach (var action in new[] { Left, Right, Submit, Back, Restart, SprayW, SprayS, Move })
            {
                action.Enable();
            }
        }

        private static InputAction Button(string name, params string[] keys)
        {
            var action = new InputAction(name, InputActionType.Button);
            foreach (var key in keys)
            {
                // Each key becomes a path such as "<Keyboard>/a", and any one of them presses the
                // button.
                action.AddBinding("<Keyboard>/" + key);
            }
            return action;
        }

        private static InputAction Axis(string name)
        {
            var action = new InputAction(name);
            // A or the left arrow gives -1 and D or the right arrow +1; holding one key from each
            // side gives 0, the composite's default when both sides are pressed.
            action.AddCompositeBinding("1DAxis")
                .With("Negative", "<Keyboard>/a").With("Negative", "<Keyboard>/leftArrow")
                .With("Positive", "<Keyboard>/d").With("Positive", "<Keyboard>/rightArrow");
            return action;
        }
    }
}
