// Stand-in for the menu library (namespaces MenuLib and MenuLib.MonoBehaviors): a small working replacement written from the plugin's calls;
// each element is a component on its own object under its parent and keeps its callback, so a click, a toggle or typing reaches it.
using System;
using System.Collections.Generic;
using MenuLib.MonoBehaviors;
using UnityEngine;

namespace MenuLib.MonoBehaviors
{
    /// <summary>
    /// Opening a page here only sets isOpen and ignores openOnTop, unlike the library, whose
    /// OpenPage shows the page in the game's menu.
    /// </summary>
    public class REPOScrollViewElement : MonoBehaviour
    {
        public float topPadding;
    }

    public abstract class REPOElement : MonoBehaviour
    {
        public string text;
        public RectTransform rectTransform => (RectTransform)transform;
        public REPOScrollViewElement repoScrollViewElement => GetComponent<REPOScrollViewElement>();
    }

    public class REPOButton : REPOElement
    {
        public Action onClick;
        public void Click() => onClick?.Invoke();
    }

    public class REPOToggle : REPOElement
    {
        public Action<bool> onToggle;
        public bool state;
        public string trueString, falseString;
        public string stateText => state ? trueString : falseString;

        public void SetState(bool value)
        {
            state = value;
            onToggle?.Invoke(value);
        }
    }

    public class REPOInputStringSystem
    {
        public string currentValue = "";
        /// <summary>Sets the shown text without notifying the field's callback.</summary>
        public void SetValue(string value) => currentValue = value;
    }

    public class REPOInputField : REPOElement
    {
        public Action<string> onValueChanged;
        public REPOInputStringSystem inputStringSystem = new REPOInputStringSystem();

        public void Type(string value)
        {
            inputStringSystem.SetValue(value);
            onValueChanged?.Invoke(value);
        }
    }

    public class REPOLabel : REPOElement { }

    public class REPOPopupPage : MonoBehaviour
    {
        public string headerText;
        public Transform scrollView;
        public bool isOpen;
        public readonly List<REPOScrollViewElement> scrollViewElements = new List<REPOScrollViewElement>();

        /// <summary>Runs the builder at once with the scroll view, and keeps what it made as a scroll view element.</summary>
        public void AddElementToScrollView(Func<Transform, RectTransform> builder)
        {
            var rect = builder(scrollView);
            scrollViewElements.Add(rect.gameObject.GetComponent<REPOScrollViewElement>() ?? rect.gameObject.AddComponent<REPOScrollViewElement>());
        }

        public void OpenPage(bool openOnTop) => isOpen = true;
    }
}

namespace MenuLib
{
    public static class MenuAPI
    {
        private static readonly List<Action<Transform>> mainMenuBuilders = new List<Action<Transform>>();

        public static void AddElementToMainMenu(Action<Transform> builder) => mainMenuBuilders.Add(builder);

        /// <summary>The host calls this when the game's main menu opens; each kept builder runs with its transform.</summary>
        public static void MainMenuOpened(Transform mainMenu)
        {
            foreach (var builder in mainMenuBuilders.ToArray()) builder(mainMenu);
        }

        public static REPOButton CreateREPOButton(string text, Action onClick, Transform parent, Vector2 localPosition = default)
        {
            var button = Create<REPOButton>(text, parent, localPosition);
            button.onClick = onClick;
            return button;
        }

        public static REPOPopupPage CreateREPOPopupPage(string headerText)
        {
            var page = new GameObject(headerText).AddComponent<REPOPopupPage>();
            page.headerText = headerText;
            page.scrollView = new GameObject("Scroll View", typeof(RectTransform)).transform;
            page.scrollView.parent = page.transform;
            return page;
        }

        public static REPOInputField CreateREPOInputField(string text, Action<string> onValueChanged, Transform parent, string defaultText = "")
        {
            var field = Create<REPOInputField>(text, parent, Vector2.zero);
            field.onValueChanged = onValueChanged;
            field.inputStringSystem.SetValue(defaultText);
            return field;
        }

        public static REPOToggle CreateREPOToggle(string text, Action<bool> onToggle, Transform parent, Vector2 localPosition = default, string trueString = "ON", string falseString = "OFF", bool defaultValue = false)
        {
            var toggle = Create<REPOToggle>(text, parent, localPosition);
            toggle.onToggle = onToggle;
            toggle.trueString = trueString;
            toggle.falseString = falseString;
            toggle.state = defaultValue;
            return toggle;
        }

        public static REPOLabel CreateREPOLabel(string text, Transform parent, Vector2 localPosition = default) => Create<REPOLabel>(text, parent, localPosition);

        private static T Create<T>(string text, Transform parent, Vector2 localPosition) where T : REPOElement
        {
            var element = new GameObject(text, typeof(RectTransform)).AddComponent<T>();
            element.text = text;
            element.transform.parent = parent;
            element.transform.position = new Vector3(localPosition.x, localPosition.y, 0f);
            return element;
        }
    }
}
