// Stand-in for the Unity engine's modules and packages that the scripts in src/ use (UI, TextMeshPro, EventSystems,
// Input System, UnityWebRequest): only the members they call. Text, colours and shown objects are printed as the screen.
using System;
using System.Net;
using System.Threading.Tasks;

namespace UnityEngine.UI
{
    public class Image : Component
    {
        Color value;
        public Color color
        {
            get => value;
            set
            {
                this.value = value;
                Debug.Log(gameObject.name + " colour: " + value);
            }
        }
    }

    public class InputField : Component
    {
        public string text = "";
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Component
    {
        string value = "";
        public string text
        {
            get => value;
            set
            {
                this.value = value;
                UnityEngine.Debug.Log(gameObject.name + ": " + value);
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
}

namespace UnityEngine.InputSystem
{
    public class InputValue
    {
        readonly object value;

        public InputValue(object value)
        {
            this.value = value;
        }
        public T Get<T>() => (T)value;
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text = "";
    }

    public class UnityWebRequest
    {
        string url;
        public DownloadHandler downloadHandler = new DownloadHandler();

        public static UnityWebRequest Get(string url) => new UnityWebRequest { url = url };

        // A real GET through the machine's proxy setting (http_proxy); on failure the text stays empty.
        public AsyncOperation SendWebRequest()
        {
            var operation = new AsyncOperation();
            Task.Run(() =>
            {
                try
                {
                    downloadHandler.text = new WebClient().DownloadString(url);
                }
                catch(WebException) { }
                operation.isDone = true;
            });
            return operation;
        }
    }
}

// Only so that the scripts' using lines resolve.
namespace UnityEngine.SceneManagement { public static class SceneManager { } }
namespace UnityEngine.Rendering { public static class GraphicsSettings { } }
