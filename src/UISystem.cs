/*
 * Runs a scene's UI: Initiate takes the Stage, adds one component per available menu to this
 * GameObject, and hooks camera rescaling in stage scenes. Every piece is built through
 * CreateUIElement, which instantiates a prefab under a parent, resets its scale and local
 * position, initiates it with this system and then positions it. The text, sprite, panel, fader,
 * background and line helpers all build on that method. OpenMenu keeps one current menu, and
 * LineArray holds segment pairs for bent connections. Several properties read through Stage, so
 * Initiate must run before anything else.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

#region CUSTOM TYPES

/// <summary>
/// Pairs a tutorial text with its background window; Window is null when the set is made without
/// one.
/// </summary>
public struct TutorialTextSet
{
	public UIText	Text;
	public UIImage	Window;

	public	TutorialTextSet(UIText text, UIImage window)
    {
		Text	= text;
		Window	= window;
	}
}

#endregion

public class UISystem : MonoBehaviour
{
	[HideInInspector] public Stage			Stage							{ get; set; }
	public TextManager						TextManager;

	public Canvas							Canvas;
	public GameObject						TextObj;
	public GameObject						SaveIconObj;
	public GameObject						InvisiblePanelObj;
	public GameObject						InfoPanelObj;
	public GameObject						MenuPanelObj;
	public GameObject						FaderObj;
	public GameObject						MenuOptionObj;
	public GameObject						WeaponMenuOptionObj;
	public GameObject						ModuleMenuOptionObj;
	public GameObject						PanelOptionObj;
	public GameObject						CircularOptionObj;
	public GameObject						OptionArrowObj;
	public GameObject						TimeDisplayObj;
	public GameObject						SpriteObj;
	public GameObject						GlowObj;
	public GameObject						BoostBarObj;
	public GameObject						LineObj;
	public GameObject						BossHealthBarObj;
	public GameObject						TargetingRingObj;
	public GameObject						PointOfInterestObj;
	public GameObject						RouteSplitterObj;
	public GameObject						MenuBackgroundObj;
	public GameObject						CloudMenuBackgroundObj;
	public GameObject						TitleBackgroundObj;
	public GameObject						TextBackgroundObj;
	public GameObject						TutorialTextBackgroundObj;
	public RectTransform					RectTransform;

	//SYSTEM
	private Camera									Cam							=> Stage.CamBase.Cam;
	private Vector3									DefaultScale				{ get; set; }
	
	//MENUS
	public bool										MenuActive					=> MenuCurrent != null;
	public bool										MenuBusy					{ get; set; }
	public MenuBase									MenuCurrent					{ get; set; }
	public Dictionary<MenuType, MenuBase>			MenuDictionary				{ get; set; }

	public RenderTextureManager						RenderTextureManager		=> Stage.Persistence.RenderTextureManager;
	public XMLReader								XMLReader					=> Stage.XMLReader;
	private Vector2									CanvasSizeMultplier			{ get; set; }
	private Vector2									CanvasSizeMultplierHalf		{ get; set; }

	/// <summary>
	/// One pair of segments per connection, indexed by the i given to DrawLineBetween2Points. Null
	/// until CreateUILineSet runs, and again after a hard RemoveAllLines.
	/// </summary>
	private UILine[][]								LineArray					{ get; set; }

	/// <summary>
	/// Each holds at most one live background; the Remove methods clear the reference as soon as
	/// the fade-out starts.
	/// </summary>
	private UIElement								MenuBackground				{ get; set; }
	private UIElement								TitleBackground				{ get; set; }



	public void Initiate(Stage stage)
	{
		DefaultScale = new Vector3(1, 1, 1);

		Stage	= stage;

		// Stage must already be set, because SetupMenus reads its scene type, stage type and
		// release data.
		SetupMenus();

		if (Stage.SceneType == SceneType.Stage)
		{
			// Only stage scenes get rescale callbacks, so the canvas size fields stay unset
			// elsewhere.
			Stage.RescaleCamera += RescaleCamera;
		}

		TextManager.Initiate(stage);
	}

	private void SetupMenus()
	{
		// Every menu is a component on this same GameObject; the indexer assignments below add
		// entries by menu type.
		MenuDictionary = new Dictionary<MenuType, MenuBase>
		{
			[MenuType.Title]					= gameObject.AddComponent<MenuTitle>(),
			[MenuType.Pause]					= gameObject.AddComponent<MenuPause>(),
			[MenuType.Options]					= gameObject.AddComponent<MenuOptions>(),
			[MenuType.Sound]					= gameObject.AddComponent<MenuSound>(),
			[MenuType.LandingPad]				= gameObject.AddComponent<MenuLandingPad>(),
			[MenuType.Controls]					= gameObject.AddComponent<MenuControls>(),
			[MenuType.Display]					= gameObject.AddComponent<MenuDisplay>(),
			[MenuType.NewWeapon]				= gameObject.AddComponent<MenuNewWeapon>(),
			[MenuType.NewModule]				= gameObject.AddComponent<MenuNewModule>(),
			[MenuType.StageComplete]			= gameObject.AddComponent<MenuStageComplete>(),
			[MenuType.StartTutorial]			= gameObject.AddComponent<MenuStartTutorial>(),
			[MenuType.ChooseDifficulty]			= gameObject.AddComponent<MenuChooseDifficulty>(),
			[MenuType.BloodShatterTutorial]		= gameObject.AddComponent<MenuBloodShatterTutorial>(),
			[MenuType.SpecialItem]				= gameObject.AddComponent<MenuSpecialItem>(),
			[MenuType.BloodMetalTutorial]		= gameObject.AddComponent<MenuBloodMetalTutorial>(),
			[MenuType.MissionComplete]			= gameObject.AddComponent<MenuMissionComplete>(),
			[MenuType.AreYouSure]				= gameObject.AddComponent<MenuAreYouSure>(),
			[MenuType.Language]					= gameObject.AddComponent<MenuLanguage>(),
		};

		// Title-only and tutorial-only menus are added conditionally; opening a menu type absent
		// from the dictionary throws KeyNotFoundException in OpenMenu.
		if (Stage.SceneType == SceneType.Title)
		{
			MenuDictionary[MenuType.NewGame]			= gameObject.AddComponent<MenuNewGame>();
			MenuDictionary[MenuType.Unlock]				= gameObject.AddComponent<MenuUnlock>();
			MenuDictionary[MenuType.StartNewGamePlus]	= gameObject.AddComponent<MenuStartNewGamePlus>();
			MenuDictionary[MenuType.CompletionStats]	= gameObject.AddComponent<MenuCompletionStats>();
		}
		else if (Stage.StageType == StageType.Tutorial)
		{
			MenuDictionary[MenuType.TurnTutorial]		= gameObject.AddComponent<MenuTurnTutorial>();
		}

		// Keyboard remapping is added only when a keyboard is in use, while the gamepad config
		// further down is added in every case.
		if (StaticGameData.UsesKeyboard)
		{
			MenuDictionary[MenuType.ControllerConfigKeyboard] = gameObject.AddComponent<MenuControllerConfigKeyboard>();
		}

		if (Stage.TherionBattleManager)
		{
			MenuDictionary[MenuType.MechUpgrade]		= gameObject.AddComponent<MenuMechUpgrade>();
		}

		if (Stage.ReleaseModeData.IsDemo)
		{
			MenuDictionary[MenuType.ThanksForPlaying]	= gameObject.AddComponent<MenuThanksForPlaying>();

			if (Stage.ReleaseModeData.LimitedStageMode == LimitedStageType.CanChooseFromLimitedSelection)
			{
				MenuDictionary[MenuType.ChooseDemoLevel]	= gameObject.AddComponent<MenuChooseDemoLevel>();
			}
		}

		if (Stage.IsDebug && Stage.ReleaseModeData.IsConsole)
		{
			MenuDictionary[MenuType.Debug]					= gameObject.AddComponent<MenuDebug>();
		}

		MenuDictionary[MenuType.ControllerConfigGamepad]	= gameObject.AddComponent<MenuControllerConfigGamepad>();

		// This runs after all conditional entries are in place, so each menu in the dictionary is
		// initiated once.
		foreach (var val in MenuDictionary.Values)
		{
			val.Initiate(this, Stage);
		}
	}

	/// <summary>
	/// str goes through XMLReader.GetText and the result is what the text shows.
	/// </summary>
	public UIText CreateText(string str, Transform parent, Vector2 pos, Vector2 anchor, TextColourType textColourType = TextColourType.Red)
	{
		UIText textObj = CreateUIElement(TextObj, parent, pos, anchor).GetComponent<UIText>();
		textObj.TextMesh.SetText(Stage.XMLReader.GetText(str), true);

		textObj.SetColour(textColourType, true);

		return textObj;
	}

	/// <summary>
	/// The window starts hidden and the text is laid out but not rendered; RoutineTutorialText
	/// sizes the window and reveals both a frame later.
	/// </summary>
	public TutorialTextSet CreateTutorialText(string str, Vector2 pos, Vector2 anchor, TMP_SpriteAsset spriteAsset, float width = 0f, TextAlignmentOptions alignment = TextAlignmentOptions.Top, bool hasWindow = true, Vector2 windowOffset = default,
		Vector2 windowSize = default, FontSizeType fontSize = FontSizeType.Normal, bool useScaledTime = true)
	{
		UIImage window = null;
		if (hasWindow)
        {
			window = CreateUIElement(TutorialTextBackgroundObj, Stage.StageCanvas.transform, Vector2.zero, anchor).GetComponent<UIImage>();
			window.IsVisible = false;
		}

		if (fontSize == FontSizeType.Normal)
        {
			LanguageType curLang = Stage.CurrentGameData.LanguageCurrent;

			// These three languages drop Normal to BetweenSmallAndNormal; an explicitly chosen
			// size is left alone.
			if (curLang == LanguageType.Polish || curLang == LanguageType.BrazilianPortuguese || curLang == LanguageType.Portuguese)
            {
				fontSize = FontSizeType.BetweenSmallAndNormal;
			}
		}

		// Null is passed so nothing is looked up; str is assigned to the mesh directly, so
		// tutorial strings show as given.
		UIText text = CreateText(null, Stage.StageCanvas.transform, pos, anchor, TextColourType.White);
		
		text.TextMesh.spriteAsset = spriteAsset;
		text.TextMesh.text = str;
		text.TextMesh.alignment = alignment;
		text.SetFontSize(fontSize);
		// A positive width fixes the rect width and turns on wrapping; with 0, neither size nor
		// wrapping is touched.
		if (width > 0f)
        {
			text.SetSize(new Vector2(width, 0f));
			text.TextMesh.enableWordWrapping = true;
		}

		//External system to work out sizing
		text.TextMesh.ComputeMarginSize();
		text.TextMesh.UpdateMeshPadding();
		text.TextMesh.UpdateVertexData();
		// The forced update fills textBounds now, and DontRender keeps the text invisible until
		// the coroutine sets Render again.
		text.TextMesh.renderMode = TextRenderFlags.DontRender;
		Bounds bounds = text.TextMesh.textBounds;

		TutorialTextSet textSet = new TutorialTextSet(text, window);
		StartCoroutine(RoutineTutorialText(textSet, str, hasWindow, windowOffset, windowSize, useScaledTime));
		
		return textSet;
    }

	private IEnumerator RoutineTutorialText(TutorialTextSet textSet, string str, bool hasWindow, Vector2 windowOffset, Vector2 windowSize, bool useScaledTime = true)
    {
		// Waits one frame so textBounds reflects the laid-out text.
		yield return null;

		UIText text = textSet.Text;
		var textBounds = textSet.Text.TextMesh.textBounds;
		Vector2 bottomLeft = text.TextMesh.transform.position + (textBounds.center - textBounds.extents);
		Vector2 topRight = text.TextMesh.transform.position + (textBounds.center + textBounds.extents);

		if (hasWindow)
		{
			UIImage window = textSet.Window;
			// Window size is the text bounds plus fixed padding: 300 by 40 bounds give 410 by 90,
			// centred on the bounds centre.
			window.SetSize(new Vector2(textBounds.size.x, textBounds.size.y) + new Vector2(110, 50));
			window.SetPosition(text.Position + new Vector2(textBounds.center.x, textBounds.center.y));
			window.FadeIn(0.35f, useScaledTime);
		}

		text.FadeIn(0.15f, useScaledTime);

		if (str != null)
		{
			// Typing runs only for a non-null string, but rendering is switched back on either
			// way.
			text.TypeText(useScaledTime, null, 4);
		}

		text.TextMesh.renderMode = TextRenderFlags.Render;
	}

	/// <summary>
	/// The window is faded only when Text is non-null, so a set whose Text is already null leaves
	/// its window alone.
	/// </summary>
	public void RemoveTutorialText(TutorialTextSet textSet, bool useScaledTime = true)
    {
		if (textSet.Text != null)
        {
			textSet.Text.FadeOut(0.25f, true, useScaledTime);
			textSet.Text = null;

			if (textSet.Window != null)
			{
				textSet.Window.FadeOut(0.25f, true, useScaledTime);
				textSet.Window = null;
			}
		}
	}

	public UIElement CreateInvisiblePanel(Transform parent, Vector2 pos, Vector2 anchor)
	{
		return CreateUIElement(InvisiblePanelObj, parent, pos, anchor);
	}

	public UIElement CreateUIElement(GameObject obj, Transform parent, Vector2 pos, Vector2 anchor)
	{
		// Scale and local position are reset before Initiate; position and anchor are applied only
		// after it.
		UIElement element = Instantiate(obj, parent).GetComponent<UIElement>();
		element.transform.localScale = DefaultScale;
		element.transform.localPosition = Vector3.zero;

		element.Initiate(this);

		element.SetPositionAndAnchor(pos, anchor);

		return element;
	}

	public UIImage CreateUISprite(Sprite sprite, Transform parent, Vector2 pos, Vector2 anchor)
	{
		UIImage imageElement = CreateUIElement(SpriteObj, parent, pos, anchor).GetComponent<UIImage>();

		// A null sprite keeps the prefab's own sprite.
		if (sprite != null)
		{
			imageElement.Image.sprite = sprite;
		}

		return imageElement;
	}

	public UIImage CreateTextBackground(Transform parent, Vector2 pos, Vector2 anchor, Vector2 size)
    {
		UIImage background = CreateUIElement(TextBackgroundObj, parent, pos, anchor).GetComponent<UIImage>();
		background.SetSize(size);

		return background;
	}

	public MenuPanel CreateMenuPanel(Transform parent, Vector2 pos, Vector2 anchor)
	{
		return CreateUIElement(MenuPanelObj, parent, pos, anchor).GetComponent<MenuPanel>();
	}

	public InfoPanel CreateInfoPanel(Transform parent, Vector2 pos, Vector2 anchor)
	{
		return CreateUIElement(InfoPanelObj, parent, pos, anchor).GetComponent<InfoPanel>();
	}

	public Fader CreateFader(FaderData faderData)
	{
		Fader element = CreateUIElement(FaderObj, transform, Vector2.zero, new Vector2(0.5f, 0.5f)).GetComponent<Fader>();
		element.Fade(faderData);

		return element;
	}

	public UIElement CreateMenuBackground(float posX = 0f, float fadeInDuration = 0.2f)
    {
		// A second call while a background exists returns null instead of a new element, so
		// callers must handle null.
		if (MenuBackground == null)
        {
			MenuBackground = CreateUIElement(MenuBackgroundObj, Stage.StageCanvas.transform, new Vector2(posX, 0f), new Vector2(0.5f, 0.5f));
			// Made the first child so it draws behind the other children of the stage canvas.
			MenuBackground.transform.SetAsFirstSibling();
			
			MenuBackground.FadeIn(fadeInDuration, false);
			return MenuBackground;
		}
		return null;
	}

	public void RemoveMenuBackground()
    {
		if (MenuBackground != null)
		{
			MenuBackground.FadeOut(0.2f, true, false);
			MenuBackground = null;
		}
	}

	public UIElement CreateTitleBackground(Vector2 pos, Transform parent = null)
	{
		// Unlike the menu background, an existing title background is faded out and replaced. The
		// new one attaches to this object unless a parent is given.
		if (TitleBackground != null)
		{
			RemoveTitleBackground();
		}

		Transform attachTransform = transform;

		if (parent != null)
        {
			attachTransform = parent;
        }

		TitleBackground = CreateUIElement(TitleBackgroundObj, attachTransform, pos, new Vector2(0.5f, 0.5f));
		TitleBackground.transform.SetAsFirstSibling();

		TitleBackground.FadeIn(0.2f, false);
		return TitleBackground;
	}

	public void RemoveTitleBackground()
	{
		if (TitleBackground != null)
		{
			TitleBackground.FadeOut(0.2f, true, false);
			TitleBackground = null;
		}
	}

	/// <summary>
	/// Draws connection i as two segments meeting at a bend. With horizontalIntersect the bend is
	/// at the x midpoint on toPoint's row: (0,0) to (10,20) bends at (5,20). Otherwise it is at the
	/// y midpoint on toPoint's column: (10,10).
	/// </summary>
	public void DrawLineBetween2Points(int i, Vector2 fromPoint, Vector2 toPoint, bool horizontalIntersect = false)
	{
		Vector2 pointCurrent = Vector2.zero;
		if (horizontalIntersect)
		{
			float xDist = fromPoint.x - toPoint.x;
			float xMid = toPoint.x + (xDist * 0.5f);
			pointCurrent = new Vector2(xMid, toPoint.y);
		}
		else
		{
			float yDist = fromPoint.y - toPoint.y;
			float yMid = toPoint.y + (yDist * 0.5f);
			pointCurrent = new Vector2(toPoint.x, yMid);
		}

		// i must be below the lineTotal given to CreateUILineSet. Only the first segment is
		// checked for null.
		if (LineArray[i][0] != null)
		{
			LineArray[i][0].DrawLine(fromPoint, pointCurrent);
			LineArray[i][1].DrawLine(pointCurrent, toPoint);
		}
	}

	public void CreateUILineSet(int lineTotal)
	{
		// Replaces LineArray with lineTotal new pairs on this object. RemoveAllLines then redraws
		// every pair at its fixed far-off coordinates.
		LineArray = new UILine[lineTotal][];
		for (int a = 0; a < LineArray.Length; a++)
		{
			LineArray[a] = new UILine[2];
			for (int b = 0; b < LineArray[a].Length; b++)
			{
				// Each segment starts 10 units long from the origin; its real endpoints come from
				// DrawLineBetween2Points.
				LineArray[a][b] = CreateUILine(Vector2.zero, new Vector3(0f, 10f, 0f), transform, new Vector2(0.5f, 0.5f));
				LineArray[a][b].name = "line " + a + " - " + b;
			}
		}

		RemoveAllLines();
	}

	private UILine CreateUILine(Vector2 point1, Vector2 point2, Transform parent, Vector2 anchor)
	{
		UILine lineElement = CreateUIElement(LineObj, parent, point1, anchor).GetComponent<UILine>();
		lineElement.DrawLine(point1, point2);

		return lineElement;
	}

	/// <summary>
	/// Without hardRemove the segments stay alive and are redrawn between two fixed points far from
	/// the origin, ready for reuse. With hardRemove each is destroyed after 0.5 s and LineArray is
	/// cleared, though the redraw still runs on them first.
	/// </summary>
	public void RemoveAllLines(bool hardRemove = false)
	{
		if (LineArray != null)
		{
			for (int a = 0; a < LineArray.Length; a++)
			{
				for (int b = 0; b < LineArray[a].Length; b++)
				{
					if (hardRemove)
					{
						Destroy(LineArray[a][b].gameObject, 0.5f);
					}
				}
				DrawLineBetween2Points(a, new Vector2(0, 10000), new Vector2(10, 10010), true);
			}

			if (hardRemove)
			{
				LineArray = null;
			}
		}
	}

	/// <summary>
	/// Scales the canvas size by the camera viewport rect: 1920 wide with a viewport width of 0.5
	/// gives 960. The half size is stored too.
	/// </summary>
	private void RescaleCamera()
	{
		Vector2 size = RectTransform.sizeDelta;
		size.x *= Cam.rect.width;
		size.y *= Cam.rect.height;

		CanvasSizeMultplier = size;
		CanvasSizeMultplierHalf = CanvasSizeMultplier * 0.5f;
	}

	/// <summary>
	/// The 0–1 viewport point is scaled by canvas size and Stage.CanvasScale, then the pivot offset
	/// is taken off. With a 1920 by 1080 canvas, scale 1 and pivot 0.5, the viewport centre becomes
	/// (960, 540) and then (0, 0).
	/// </summary>
	public Vector2 WorldToCanvasPoint(Vector3 pos)
    {
		Vector2 camPoint = Cam.WorldToViewportPoint(pos);
		camPoint.x *= RectTransform.sizeDelta.x * Stage.CanvasScale.x;
		camPoint.y *= RectTransform.sizeDelta.y * Stage.CanvasScale.y;

		camPoint.x -= RectTransform.sizeDelta.x * RectTransform.pivot.x * Stage.CanvasScale.x;
		camPoint.y -= RectTransform.sizeDelta.y * RectTransform.pivot.y * Stage.CanvasScale.y;

		return camPoint;
	}

	public static Vector2 WorldToScreenWithScale(Canvas myCanvas, Camera camera, Vector2 targetPosition)
	{
		return RectTransformUtility.WorldToScreenPoint(camera, targetPosition) / myCanvas.scaleFactor;
	}

	public static void PlaceRectAtWorldPosition(Canvas myCanvas, Camera camera, Vector2 targetPosition, RectTransform myRect)
	{
		targetPosition = WorldToScreenWithScale(myCanvas, camera, targetPosition);

		RectTransform myCanvasRectTransform = myCanvas.GetComponent<RectTransform>();
		// Half sizes are truncated to whole units. The offset is minus anchorMax times the full
		// size, so with anchorMax (0.5, 0.5) on a 1920 by 1080 screen at scale 1, a target at the
		// screen centre lands at (0, 0).
		int halfW = (int)(Screen.width / myCanvas.scaleFactor) / 2;
		int halfH = (int)(Screen.height / myCanvas.scaleFactor) / 2;
		Vector2 newAnchoredPos = new Vector2(-myRect.anchorMax.x * 2 * halfW, -myRect.anchorMax.y * 2 * halfH);
		myRect.anchoredPosition = newAnchoredPos + targetPosition;
	}

	//MENUS

	public void OpenMenu(MenuType menuType, bool useOptionCurrentMemory = false)
	{
		// The previous menu is closed before the new one is created, so only one menu is current.
		if (MenuCurrent != null)
		{
			MenuCurrent.Close();
		}

		// MenuBusy is set here but nothing in this class clears it.
		MenuBusy = true;

		MenuCurrent = MenuDictionary[menuType];
		MenuCurrent.CreateMenu(useOptionCurrentMemory);
	}

	public void OpenAreYouSureMenu(AreYouSureType areYouSureType)
    {
		// The type must be set before OpenMenu, since CreateMenu runs inside that call and the
		// same component is reused on every opening.
		MenuDictionary[MenuType.AreYouSure].GetComponent<MenuAreYouSure>().AreYouSureType = areYouSureType;
		OpenMenu(MenuType.AreYouSure, false);
	}
}
