/*
 * Provides a HUD layer base that measures the time between frames, owns a list of touch-button
 * panels and can draw their screen rectangles as debug lines. HudButton reads its child objects
 * and start transform once, then shows and fades itself by writing alpha into its meshes' vertex
 * colours. TouchDriveInput clears its pedal, steer and jump values at the start of each Update,
 * then fills them from arrow keys, editor mouse clicks or touches on three TouchButtons; DriveHud
 * only keeps that input and its automatic flag. ArcadeTrackMode builds pickup slots from the
 * children of its extra-items root, moves each one along a sine path, collects it by distance and
 * brings some kinds back after a delay.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
namespace App.Achievements
{
	public class HudLayer
	{
		/// <summary>
		/// Wraps one panel that has children whose names start with "Bg" and "Button", and keeps
		/// its start transform so Reset can restore it.
		/// </summary>
		public class HudButton : App.Hud.RaceHud.HudPanel
		{
			private const float DimmedAlpha = 0.5f;

			public GameObject Button;

			/// <summary>
			/// Filled only while still zero, so the first CaptureLayout call fixes it and later
			/// calls keep it.
			/// </summary>
			private Vector2 relativePosition = Vector2.zero;

			/// <summary>
			/// The background's area as fractions of the reference size, measured from the
			/// bottom-left corner; UpdateScreenRect turns it into pixels.
			/// </summary>
			private Rect normalizedRect = new Rect(0f,0f,0f,0f);

			/// <summary>
			/// Activate sets it to 1; each Fade call lowers it by the amount given and uses what is
			/// left to scale the half alpha.
			/// </summary>
			public float fadeLevel;

			public Mesh buttonMesh;

			private Vector2 initialSize = Vector2.zero;

			/// <summary>
			/// Pixel rectangle rebuilt on every Layout; HudLayer.Update draws it in debug mode.
			/// </summary>
			public Rect screenRect;

			public GameObject background;

			public Mesh backgroundMesh;

			public Transform backgroundTransform;

			public Transform rootTransform;

			/// <summary>
			/// Captured in CaptureLayout and written back by Reset.
			/// </summary>
			private Vector3 initialPosition;

			private Vector3 initialScale;

			/// <summary>
			/// CaptureLayout runs after the base constructor and does nothing if panelObject is
			/// still null by then.
			/// </summary>
			public HudButton(string name)
				: base(name)
			{
				this.fadeLevel = 0f;
				this.CaptureLayout();
			}

			/// <summary>
			/// panelObject is set before CaptureLayout so the child search runs on the given
			/// object; fadeLevel keeps its default of 0.
			/// </summary>
			public HudButton(GameObject game_object)
				: base(string.Empty)
			{
				this.panelObject = game_object;
				this.CaptureLayout();
			}

			/// <summary>
			/// The width argument is passed on as UpdateScreenRect's scale factor.
			/// </summary>
			public override void Layout(float width, float height)
			{
				base.Layout(width, height);
				this.UpdateScreenRect(width, height);
			}

			/// <summary>
			/// GetActive sets alpha 0.5, and SetButtonAlpha activates any panel whose alpha is
			/// above zero, so a faded-out panel becomes visible again before its transform is
			/// restored.
			/// </summary>
			public void Reset()
			{
				this.GetActive();
				this.panelObject.transform.localScale = this.initialScale;
				this.panelObject.transform.position = this.initialPosition;
				Core.Logger.Log(LogCat.HUD, string.Concat(new object[]
				{
					"resetting ",
					this.panelObject.name,
					" to pos ",
					this.initialPosition,
					" scale ",
					this.initialScale
				}));
			}

			public void SetActive(bool active)
			{
				Core.Logger.SetActive(this.panelObject, active);
				// The background is shown only in debug mode, whatever the requested state.
				this.background.SetActive(Core.Logger.IsDebugMode() != false);
			}

			public void SetButtonAlpha(float alpha)
			{
				// An alpha of zero or less only hides the panel and leaves both meshes as they
				// are.
				this.panelObject.SetActive(alpha > 0f);
				if (alpha > 0f)
				{
					this.SetMeshAlpha(this.buttonMesh, alpha);
					if (Core.Logger.IsDebugMode() != false)
					{
						this.SetMeshAlpha(this.backgroundMesh, 0.3f);
					}
				}
			}

			public void GetActive()
			{
				this.SetButtonAlpha(0.5f);
			}

			public void Activate()
			{
				this.fadeLevel = 1f;
			}

			public void Dim()
			{
				this.SetButtonAlpha(0.5f);
			}

			public void Fade(float amount)
			{
				// Example: fadeLevel 1 and amount 0.25 leave 0.75, so the alpha becomes 0.375.
				// Once the result is zero or less the panel is hidden and fadeLevel keeps its last
				// positive value.
				float remaining = this.fadeLevel - amount;
				if (remaining <= 0f)
				{
					this.panelObject.SetActive(false);
				}
				else
				{
					float num = remaining / 1f;
					this.SetButtonAlpha(0.5f * num);
					this.fadeLevel = remaining;
				}
			}

			/// <summary>
			/// Scales above 1 grow at half rate: a scale of 3 gives a factor of 2. Rects centred in
			/// the right half take x and width straight from Screen.width without that factor; the
			/// others use the reference width times the factor. Vertically, y always uses the
			/// reference height times the factor, and the height uses Screen.height only when the
			/// centre is above 0.5.
			/// </summary>
			private void UpdateScreenRect(float scale, float height)
			{
				float num = scale;
				if (scale > 1f)
				{
					float num2 = scale - 1f;
					num2 *= 0.5f;
					num = 1f + num2;
				}
				float x = this.normalizedRect.x + this.normalizedRect.width * 0.5f;
				float y = this.normalizedRect.y + this.normalizedRect.height * 0.5f;
				float x2 = 0f;
				float y2 = 0f;
				float width = 0f;
				float rectHeight = 0f;
				if (x > 0.5f)
				{
					x2 = this.normalizedRect.x * (float)Screen.width;
					width = this.normalizedRect.width * (float)Screen.width;
				}
				else
				{
					x2 = this.normalizedRect.x * App.Hud.RaceHud.ReferenceWidth * num;
					width = this.normalizedRect.width * App.Hud.RaceHud.ReferenceWidth * num;
				}
				if (y > 0.5f)
				{
					y2 = this.normalizedRect.y * App.Hud.RaceHud.ReferenceHeight * num;
					rectHeight = this.normalizedRect.height * (float)Screen.height;
				}
				else
				{
					y2 = this.normalizedRect.y * App.Hud.RaceHud.ReferenceHeight * num;
					rectHeight = this.normalizedRect.height * App.Hud.RaceHud.ReferenceHeight * num;
				}
				this.screenRect = new Rect(x2, y2, width, rectHeight);
			}

			/// <summary>
			/// A later child with the same name prefix replaces an earlier one. The first capture
			/// needs a "Bg" child, because the normalized rect is read from backgroundTransform.
			/// </summary>
			private void CaptureLayout()
			{
				if (this.panelObject != null)
				{
					for (int i = 0; i < this.panelObject.transform.childCount; i++)
					{
						GameObject gameObject = this.panelObject.transform.GetChild(i).gameObject;
						if (gameObject.name.StartsWith("Bg"))
						{
							this.background = gameObject;
							this.backgroundTransform = this.background.transform;
							// sharedMesh is the mesh asset itself, so the alpha that SetMeshAlpha
							// writes reaches every renderer using that mesh.
							this.backgroundMesh = this.background.GetComponentInChildren<MeshFilter>().sharedMesh;
							this.background.SetActive(Core.Logger.IsDebugMode() != false);
						}
						else if (gameObject.name.StartsWith("Button"))
						{
							this.Button = gameObject;
							MeshFilter componentInChildren = this.Button.GetComponentInChildren<MeshFilter>();
							this.buttonMesh = componentInChildren.sharedMesh;
						}
					}
					this.rootTransform = this.panelObject.transform;
					Vector3 position = this.rootTransform.position;
					Vector3 localScale = this.rootTransform.localScale;
					this.initialScale = localScale;
					this.initialPosition = position;
					if (this.relativePosition == Vector2.zero)
					{
						// Only the size of the offset is stored here; the sign is put back further
						// down when screenPosition is built.
						this.relativePosition = new Vector2(Mathf.Abs(position.x / App.Hud.RaceHud.ReferenceWidth), Mathf.Abs(position.y / App.Hud.RaceHud.ReferenceHeight));
						// Adds the background's local offset, moves back half its scale to reach
						// its left edge, then adds half the reference width to put the origin at
						// the corner. With reference width W, position 0, offset 0 and background
						// scale 0.2W, this gives left 0.4 and width 0.2.
						float num = position.x + this.backgroundTransform.localPosition.x - this.backgroundTransform.localScale.x * 0.5f + App.Hud.RaceHud.ReferenceWidth * 0.5f;
						float num2 = position.y + this.backgroundTransform.localPosition.y - this.backgroundTransform.localScale.y * 0.5f + App.Hud.RaceHud.ReferenceHeight * 0.5f;
						num /= App.Hud.RaceHud.ReferenceWidth;
						num2 /= App.Hud.RaceHud.ReferenceHeight;
						float num3 = this.backgroundTransform.localScale.x / App.Hud.RaceHud.ReferenceWidth;
						float num4 = this.backgroundTransform.localScale.y / App.Hud.RaceHud.ReferenceHeight;
						this.normalizedRect = new Rect(num, num2, num3, num4);
					}
					if (this.initialSize == Vector2.zero)
					{
						this.initialSize = new Vector2(localScale.x, localScale.y);
					}
					// Each axis keeps the sign of the panel's start position, so panels left of or
					// below the centre get negative screenPosition components.
					int num5 = (position.x / App.Hud.RaceHud.ReferenceWidth >= 0f) ? 1 : -1;
					int num6 = (position.y / App.Hud.RaceHud.ReferenceHeight >= 0f) ? 1 : -1;
					this.screenPosition = new Vector2(this.relativePosition.x * (float)num5, this.relativePosition.y * (float)num6);
					this.baseScale = new Vector2(this.initialSize.x, this.initialSize.y);
					// Every captured panel starts activated at half alpha.
					this.SetButtonAlpha(0.5f);
				}
			}

			/// <summary>
			/// Mesh.colors returns a copy, so the edited array has to be assigned back. When the
			/// colour array is as long as the vertex array, only alpha changes and the colours
			/// stay; otherwise, for example when the mesh has no colours, every vertex is set to
			/// white with that alpha.
			/// </summary>
			private void SetMeshAlpha(Mesh mesh, float alpha)
			{
				if (mesh == null)
				{
					return;
				}
				if (mesh.colors.Length == mesh.vertexCount)
				{
					Color[] colors = mesh.colors;
					for (int i = 0; i < colors.Length; i++)
					{
						colors[i].a = alpha;
					}
					mesh.colors = colors;
				}
				else
				{
					Color[] array = new Color[mesh.vertexCount];
					for (int i = 0; i < array.Length; i++)
					{
						array[i] = new Color(1f, 1f, 1f, alpha);
					}
					mesh.colors = array;
				}
			}
		}
		protected const float MaxScale = 3f;
		/// <summary>
		/// -1 means no frame has been timed yet; Update then takes the current time, so the first
		/// frameDelta is about zero.
		/// </summary>
		private float lastFrameTime;
		protected float frameDelta;
		protected const float MinScale = 1f;
		protected List<HudButton> buttons = new List<HudButton>();
		/// <summary>
		/// Cleared by Reset.
		/// </summary>
		protected Dictionary<GUIElement, float> elementAlphas;
		protected App.Hud.RaceManager hudState;
		public HudLayer()
		{
			this.lastFrameTime = (this.frameDelta = -1f);
			this.elementAlphas = new Dictionary<GUIElement, float>();
			this.hudState = Startup.SceneState.TickGuarded<App.Hud.RaceManager>();
		}

		/// <summary>
		/// position is in 0..1 screen space, and the half-size of the texture's pixel inset keeps
		/// it fully on screen. Example: an inset 100 px wide on a 1000 px screen gives a half-width
		/// of 0.05, so x 0.02 becomes 0.05. The left and bottom checks run first, so a texture
		/// larger than the screen ends up pinned to that edge.
		/// </summary>
		protected void ClampToScreen(GUITexture gui_texture, ref Vector2 position)
		{
			float num = gui_texture.pixelInset.width * 0.5f / (float)Screen.width;
			float num2 = gui_texture.pixelInset.height * 0.5f / (float)Screen.height;
			if (position.x - num < 0f)
			{
				position.x = num;
			}
			else if (position.x + num > 1f)
			{
				position.x = 1f - num;
			}
			if (position.y - num2 < 0f)
			{
				position.y = num2;
			}
			else if (position.y + num2 > 1f)
			{
				position.y = 1f - num2;
			}
		}

		/// <summary>
		/// Scales above 1 are capped at 1, and the inset is centred on the element. Example: a 256
		/// px texture at scale 0.5 gets an inset of 128 px starting at -64.
		/// </summary>
		protected void ApplyPixelScale(GUITexture gui_texture, float scale, float initial_scale)
		{
			if (gui_texture != null)
			{
				float num = (float)gui_texture.texture.width * ((scale <= 1f) ? scale : 1f);
				float num2 = (float)gui_texture.texture.height * ((scale <= 1f) ? scale : 1f);
				gui_texture.pixelInset = new Rect(-num * 0.5f, -num2 * 0.5f, num, num2);
			}
		}

		/// <summary>
		/// Clears the timing so the next Update starts a fresh delta, and restores every button.
		/// </summary>
		public void Reset()
		{
			this.lastFrameTime = (this.frameDelta = -1f);
			foreach (var i in this.buttons)
			{
				i.Reset();
			}
			this.elementAlphas.Clear();
		}

		public virtual void OnTick(float width, float height)
		{
		}

		/// <summary>
		/// Textures have their own colour changed, while text changes the colour of its material;
		/// other element types are left alone.
		/// </summary>
		protected void SetElementAlpha(GUIElement gui_element, float alpha_value)
		{
			if (gui_element is GUITexture)
			{
				GUITexture gUITexture = gui_element as GUITexture;
				Color color = gUITexture.color;
				color.a = alpha_value;
				gUITexture.color = color;
			}
			else if (gui_element is GUIText)
			{
				GUIText gUIText = gui_element as GUIText;
				Color color2 = gUIText.material.color;
				color2.a = alpha_value;
				gUIText.material.color = color2;
			}
		}

		public virtual void SetVisible(bool visible = true)
		{
		}

		/// <summary>
		/// When the HUD is hidden it hides this layer and returns false without updating the frame
		/// timing. In debug mode it draws the screen border around the origin, and each button's
		/// screenRect moved back by half the screen size so both use the same centred space.
		/// </summary>
		public virtual bool Update()
		{
			if (Core.Logger.IsHudHidden() != false)
			{
				this.SetVisible(false);
				return false;
			}
			if (this.lastFrameTime < 0f)
			{
				this.lastFrameTime = Core.Logger.GetTime();
			}
			if (Core.Logger.IsDebugMode() != false)
			{
				float num = -(float)Screen.width * 0.5f;
				float num2 = (float)Screen.width * 0.5f;
				float num3 = -(float)Screen.height * 0.5f;
				float num4 = (float)Screen.height * 0.5f;
				Debug.DrawLine(new Vector3(num, num3), new Vector3(num2, num3));
				Debug.DrawLine(new Vector3(num, num4), new Vector3(num2, num4));
				Debug.DrawLine(new Vector3(num, num3), new Vector3(num, num4));
				Debug.DrawLine(new Vector3(num2, num3), new Vector3(num2, num4));
				foreach (var i in this.buttons)
				{
					float num5 = i.screenRect.xMin - (float)Screen.width * 0.5f;
					float num6 = i.screenRect.xMax - (float)Screen.width * 0.5f;
					float num7 = i.screenRect.yMin - (float)Screen.height * 0.5f;
					float num8 = i.screenRect.yMax - (float)Screen.height * 0.5f;
					Debug.DrawLine(new Vector3(num5, num7), new Vector3(num6, num7));
					Debug.DrawLine(new Vector3(num5, num8), new Vector3(num6, num8));
					Debug.DrawLine(new Vector3(num5, num7), new Vector3(num5, num8));
					Debug.DrawLine(new Vector3(num6, num7), new Vector3(num6, num8));
				}
			}
			// Time since the previous Update; it is measured after the debug drawing, and both
			// reads use Core.Logger.GetTime.
			this.frameDelta = Core.Logger.GetTime() - this.lastFrameTime;
			this.lastFrameTime = Core.Logger.GetTime();
			return !this.hudState.AddSingletonChild();
		}
	}
	public class DriveHud : HudLayer
	{
		/// <summary>
		/// The automatic flag is read once here, so later changes to the input's flag do not reach
		/// this HUD.
		/// </summary>
		public DriveHud(TouchDriveInput driveInput)
		{
			this.input = driveInput;
			this.isAutomatic = driveInput.IsAutomatic();
		}

		protected bool isAutomatic;

		protected TouchDriveInput input;
	}
	public class TouchDriveInput : TouchInputBase
	{
		public TouchDriveInput(string name, bool isAutomatic)
			: base(name)
		{
			this.automatic = isAutomatic;
			// All three buttons start with empty rectangles.
			this.brakeButton = new TouchButton("Brake", new Rect(0f, 0f, 0f, 0f));
			this.throttleButton = new TouchButton("Throttle", new Rect(0f, 0f, 0f, 0f));
			this.jumpButton = new TouchButton("Jump", new Rect(0f, 0f, 0f, 0f));
		}

		public bool IsAutomatic()
		{
			return this.automatic;
		}

		public TouchButton GetBrakeButton()
		{
			return this.brakeButton;
		}

		public TouchButton GetThrottleButton()
		{
			return this.throttleButton;
		}

		public TouchButton GetJumpButton()
		{
			return this.jumpButton;
		}

		public float GetClutchInput()
		{
			return this.clutchInput;
		}

		public float GetSteerInput()
		{
			return this.steerInput;
		}

		public float GetPedalInput()
		{
			return this.pedalInput;
		}

		public float GetJumpInput()
		{
			return this.jumpInput;
		}

		/// <summary>
		/// The released finger is passed to all three buttons, so whichever button held it lets go.
		/// </summary>
		protected override void OnTouchReleased(int fingerId)
		{
			base.OnTouchReleased(fingerId);
			this.brakeButton.ReleaseFinger(fingerId);
			this.throttleButton.ReleaseFinger(fingerId);
			this.jumpButton.ReleaseFinger(fingerId);
		}

		/// <summary>
		/// Inputs are set back to zero each frame so nothing carries over. The automatic default of
		/// full pedal is written before base.Update, so any value set during base.Update replaces
		/// it.
		/// </summary>
		public override void Update()
		{
			this.pedalInput = 0f;
			this.clutchInput = 0f;
			this.steerInput = 0f;
			this.jumpInput = 0f;
			if (this.automatic != false)
			{
				this.pedalInput = 1f;
			}
			base.Update();
		}

		/// <summary>
		/// Left wins over right and up wins over down. If this runs, the pedal is set back to 0
		/// when no arrow key is held, replacing the automatic default.
		/// </summary>
		protected override void UpdateMouse()
		{
			this.steerInput = 0f;
			if (Input.GetKey(KeyCode.LeftArrow) != false)
			{
				this.steerInput = -1f;
			}
			else if (Input.GetKey(KeyCode.RightArrow) != false)
			{
				this.steerInput = 1f;
			}
			this.pedalInput = ((Input.GetKey(KeyCode.UpArrow) == false) ? ((Input.GetKey(KeyCode.DownArrow) == false) ? 0f : -1f) : 1f);
			if (Application.isEditor != false)
			{
				this.HandleMouseInput();
			}
		}

		/// <summary>
		/// Called only in the editor. A click goes to brake and throttle, never to jump, and brake
		/// wins when both are pressed.
		/// </summary>
		protected virtual void HandleMouseInput()
		{
			if (Input.GetMouseButtonDown(0) != false)
			{
				this.brakeButton.OnMouseDown(App2.GameRoot.MousePosition());
				this.throttleButton.OnMouseDown(App2.GameRoot.MousePosition());
			}
			else if (Input.GetMouseButtonUp(0) != false)
			{
				this.brakeButton.OnMouseUp();
				this.throttleButton.OnMouseUp();
			}
			if (this.brakeButton.IsPressed() != false)
			{
				this.pedalInput = -1f;
			}
			else if (this.throttleButton.IsPressed() != false)
			{
				this.pedalInput = 1f;
			}
		}

		/// <summary>
		/// Brake is checked before throttle, so holding both gives -1; jump is checked on its own.
		/// </summary>
		protected override void UpdateTouches()
		{
			base.UpdateTouches();
			if (this.brakeButton.IsPressed() != false)
			{
				this.pedalInput = -1f;
			}
			else if (this.throttleButton.IsPressed() != false)
			{
				this.pedalInput = 1f;
			}
			if (this.jumpButton.IsPressed() != false)
			{
				this.jumpInput = 1f;
			}
		}

		/// <summary>
		/// Every button receives each moved touch and decides itself whether the touch is inside
		/// it.
		/// </summary>
		protected override void OnTouchMoved(Touch touch)
		{
			base.OnTouchMoved(touch);
			this.brakeButton.HandleTouch(touch);
			this.throttleButton.HandleTouch(touch);
			this.jumpButton.HandleTouch(touch);
		}

		/// <summary>
		/// The value is clamped after sensitivity and the curve is applied to its size, so the sign
		/// stays the same. Example: -0.25 with sensitivity 2 and exponent 2 becomes -0.5, then 0.25
		/// with a negative sign, giving -0.25.
		/// </summary>
		protected float ApplyCurve(float value, float sensitivity, float exponent)
		{
			value = ClientUpdate.MathUtil.Clamp(value * sensitivity, -1f, 1f);
			int num = ClientUpdate.MathUtil.Sign(value);
			value = ClientUpdate.MathUtil.Pow(ClientUpdate.MathUtil.Abs(value), exponent) * (float)num;
			return value;
		}

		public virtual void OnPause()
		{
		}

		public virtual bool IsFinished()
		{
			return false;
		}

		protected bool automatic;

		protected TouchButton brakeButton;

		protected TouchButton throttleButton;

		protected TouchButton jumpButton;

		protected float clutchInput;

		protected float pedalInput;

		protected float steerInput;

		protected float jumpInput;
	}
	public class ScoreEntry : ParamsBase
	{
		public ScoreEntry(int rank, int wins, int losses, bool isLocked)
		{
			this.Rank = rank;
			this.Wins = wins;
			this.Losses = losses;
			this.IsLocked = isLocked;
		}

		public int Rank;

		public bool IsLocked;

		public int Wins;

		public int Losses;
	}
	public class FlagHolder : ParamsBase
	{
		public FlagHolder(bool flag)
		{
			this.IsEnabled = flag;
		}

		public bool IsEnabled;
	}
	public class Placeholder : ParamsBase
	{
		public Placeholder()
		{
		}
	}
	public class ParamsBase
	{
		public ParamsBase()
		{
		}
	}
	/// <summary>
	/// A score-based mode in which the displayed value and the tracked value are both the current
	/// Score.
	/// </summary>
	public class ArcadeTrackMode : GameModeBase
	{
		public ArcadeTrackMode()
		{
		}

		public override float GetDisplayValue()
		{
			return (float)this.Score;
		}

		public override float GetTrackValue()
		{
			return (float)this.Score;
		}

		public override GameModeBase.ModeKind GetScoreKind()
		{
			return GameModeBase.ModeKind.Score;
		}

		/// <summary>
		/// Returns false without building slots when no extra items are set; in every other case it
		/// returns what base.Initialize returned. Update reads items.Length unchecked, so slots
		/// must have been built before Update runs.
		/// </summary>
		public override bool Initialize(App.Hud.RunnerBase runner, TrackSetup trackSetup)
		{
			bool flag = base.Initialize(runner, trackSetup);
			if (trackSetup.ExtraItems == null)
			{
				Core.Logger.LogWarning(LogCat.PHYSICS, "no extra items defined for arcade mode", null);
				return false;
			}
			// One slot per child of ExtraItemsRoot. A slot starts visible and stationary with
			// Kind0 and hit radius 1, and an ArcadeParams component on the child replaces the
			// kind, the direction and the frequency.
			this.items = new ArcadeTrackMode.ItemSlot[this.ExtraItemsRoot.transform.childCount];
			for (int i = 0; i < this.ExtraItemsRoot.transform.childCount; i++)
			{
				ArcadeTrackMode.ItemSlot slot;
				slot = default(ArcadeTrackMode.ItemSlot);
				slot.IsVisible = true;
				slot.BasePosition = new ClientUpdate.Vector3D(this.ExtraItemsRoot.transform.GetChild(i).position);
				slot.MoveDirection = ClientUpdate.Vector3D.Zero;
				slot.SpawnInterval = 0f;
				slot.HitRadius = 1f;
				slot.ItemType = ArcadeParams.ItemKind.Kind0;
				slot.ItemObject = this.ExtraItemsRoot.transform.GetChild(i).gameObject;
				slot.RespawnTimer = 0f;
				ArcadeParams component = slot.ItemObject.GetComponent<ArcadeParams>();
				if (component)
				{
					slot.ItemType = component.Itemtype;
					slot.MoveDirection = new ClientUpdate.Vector3D(component.MoveDirection);
					slot.SpawnInterval = component.Frequency;
				}
				this.items[i] = slot;
			}
			// Indexed by the integer value of the item kind; only kinds marked true get a respawn
			// timer when collected.
			this.itemTypeEnabled = new bool[4];
			this.itemTypeEnabled[0] = false;
			this.itemTypeEnabled[1] = true;
			this.itemTypeEnabled[2] = true;
			this.itemTypeEnabled[3] = true;
			return flag;
		}

		/// <summary>
		/// Update moves and toggles item objects only while focused, so gaining focus brings every
		/// object in line with its slot's IsVisible.
		/// </summary>
		public override bool SetFocused(bool focused)
		{
			bool flag = base.SetFocused(focused);
			if (flag && this.items != null)
			{
				for (int i = 0; i < this.items.Length; i++)
				{
					this.items[i].ItemObject.SetActive(this.items[i].IsVisible);
				}
			}
			return flag;
		}

		public override void Update()
		{
			base.Update();
			int previousGate = this.CurrentGate;
			// The gate outcome is read before the checks for a skipped gate and for the finish.
			GameModeBase.GateResult result = this.CheckGates(this.RaceState.CurrentRotation(), this.RaceState.CurrentPosition());
			if (result == GameModeBase.GateResult.Passed || result == GameModeBase.GateResult.FinishedIncomplete)
			{
				// A jump of more than one gate, for example from 2 to 4, closes the last two gates
				// and moves the camera back to the previous gate.
				if (this.CurrentGate > previousGate + 1)
				{
					this.SetGateOpen(this.CurrentGate - 1, false);
					this.SetGateOpen(this.CurrentGate, false);
					this.PositionCamera(previousGate);
				}
			}
			switch (result)
			{
			case GameModeBase.GateResult.Finished:
				this.FinishValue = this.RaceState.GetPhysics().GetTime();
				this.Completed = true;
				break;
			case GameModeBase.GateResult.FinishedIncomplete:
				this.FinishValue = this.RaceState.GetPhysics().GetTime();
				this.Completed = true;
				this.Failed = true;
				break;
			}
			float time = this.RaceState.GetPhysics().GetTime();
			for (int i = 0; i < this.items.Length; i++)
			{
				if (this.items[i].IsVisible)
				{
					// The item moves along MoveDirection scaled by sin(time × SpawnInterval); an
					// interval of 0 keeps it at BasePosition.
					ClientUpdate.Vector3D position = this.items[i].BasePosition + this.items[i].MoveDirection * (float)ClientUpdate.MathUtil.Sin(time * this.items[i].SpawnInterval);
					if (this.IsFocused)
					{
						this.items[i].ItemObject.transform.position = position.ToVector3();
					}
					float distance = (position - this.RaceState.CurrentPosition()).Magnitude();
					// The hit distance is the slot's radius plus HitMargin, which is 3.25 for the
					// default radius of 1.
					if (distance < this.items[i].HitRadius + 2.25f)
					{
						this.items[i].IsVisible = false;
						this.ApplyItem(this.items[i].ItemType);
						// Every collected item is switched off; kinds whose enabled flag is false get
						// no respawn timer, so they never come back.
						if (this.IsFocused)
						{
							this.items[i].ItemObject.SetActive(false);
						}
						if (this.itemTypeEnabled[(int)this.items[i].ItemType])
						{
							this.items[i].RespawnTimer = 1f;
						}
					}
				}
				else if (this.items[i].RespawnTimer > 0f)
				{
					// The countdown uses the physics step, and reaching zero makes the slot
					// visible again.
					this.items[i].RespawnTimer -= this.RaceState.GetPhysics().GetDeltaTime();
					if (this.items[i].RespawnTimer <= 0f)
					{
						this.items[i].IsVisible = true;
						if (this.IsFocused)
						{
							this.items[i].ItemObject.SetActive(true);
						}
					}
				}
			}
		}

		/// <summary>
		/// Kind0 adds 100 points, Kind1 doubles both motion vectors, Kind3 halves them and Kind2
		/// adds 15 to the vertical component of PositionDelta. Any other value does nothing.
		/// </summary>
		private void ApplyItem(ArcadeParams.ItemKind kind)
		{
			switch (kind)
			{
			case ArcadeParams.ItemKind.Kind0:
				this.Score += 100;
				break;
			case ArcadeParams.ItemKind.Kind1:
				this.RaceState.PositionDelta *= 2f;
				this.RaceState.Velocity *= 2f;
				break;
			case ArcadeParams.ItemKind.Kind3:
				this.RaceState.PositionDelta *= 0.5f;
				this.RaceState.Velocity *= 0.5f;
				break;
			case ArcadeParams.ItemKind.Kind2:
				this.RaceState.PositionDelta.Y += 15f;
				break;
			}
		}

		protected ArcadeTrackMode.ItemSlot[] items;

		protected bool[] itemTypeEnabled;

		private const float HitMargin = 2.25f;

		private const float RespawnDelay = 1f;

		/// <summary>
		/// A struct, so writing through items[i] changes the stored element in place; changes made
		/// to a local copy would be lost.
		/// </summary>
		protected struct ItemSlot
		{
			public bool IsVisible;

			public float SpawnInterval;

			public GameObject ItemObject;

			public ClientUpdate.Vector3D MoveDirection;

			public ClientUpdate.Vector3D BasePosition;

			public float HitRadius;

			public ArcadeParams.ItemKind ItemType;

			public float RespawnTimer;
		}
	}
}
