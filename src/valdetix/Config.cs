/*
 * Holds constants for scene indices and hierarchy paths. When it wakes, it also exposes a static
 * Instance and the UI canvas scale factor read at that moment.
 */
using UnityEngine;

namespace valdetix
{
    public class Config : MonoBehaviourExtend
    {
        public static Config Instance { get; private set; }

        public const int SCENE_MAINMENU = 0;

        public const string EDITOR_PATH_RUNTIME = "Runtime";
        public const string EDITOR_PATH_PLAYGROUND = "Playground";

        /// <summary>
        /// This resolves to Playground/HexagonsContainer.
        /// </summary>
        public const string EDITOR_PATH_HEXAGONS_CONTAINER = EDITOR_PATH_PLAYGROUND + "/HexagonsContainer";

        public const string EDITOR_PATH_PLAYERS_CONTROLLER = "Common/PlayersController";

        public const string EDITOR_PATH_GAMECONTROLLER = "GameController";

        public const string PATH_POWERUPSMANAGER = "Common/PowerupsManager";

        [SerializeField]
        private Canvas _UICanvas;

        public float ScaleFactor { get { return _scaleFactor; } }

        private float _scaleFactor;

        void Awake()
        {
            // The scale factor is read only once, in Awake, so later changes to the canvas scale
            // do not show in ScaleFactor.
            _scaleFactor = _UICanvas.scaleFactor;
            Instance = this;
        }
    }
}
