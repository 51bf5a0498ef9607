/*
 * Runs the end-credits scene. On wake it fades in, starts the credits music and starts three
 * coroutines that each run once per frame: one lowers and spins a sword model, one scrolls credit
 * lines upward from a fixed queue, and one watches for the pause input. The scroll ending and the
 * pause input both lead to Finish, which chooses the next scene from the save slot's completion
 * data. The CreditsSkipped flag lets only the first of those calls take effect, and it also ends
 * the pause watcher.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Credits : Stage {
	[SerializeField]
	private Transform SwordHolderTrans = default;
	[SerializeField]
	private Transform SwordTrans = default;
	[SerializeField]
	private MusicData CreditsMusic = default;

	public override SceneType SceneType {
		get { return SceneType.Other; }
	}

	/// <summary>
	/// Finish sets this after it requests a scene jump. It blocks a second jump if the scroll end
	/// and the pause input both fire, and it ends the skip loop.
	/// </summary>
	private bool CreditsSkipped { get; set; }

	protected override void Awake() {
		base.Awake();

		UISystem.CreateFader(new FaderData(FaderColour.Black, 1, 0, 3f, true));

		SoundPlayer.MusicController.PlayMusic(CreditsMusic);
		// The sword and scroll coroutines loop forever; only the skip coroutine ends on its own.
		StartCoroutine(RoutineSkipCredits());
		StartCoroutine(RoutineCreditsScroll());
		StartCoroutine(RoutineSwordSpin());
	}

	private IEnumerator RoutineSwordSpin() {
		// Velocity in world units per second, scaled by Time.deltaTime so the descent doesn't
		// depend on frame rate: starting at y 10.5, the holder is about 1.1 units lower after 10
		// seconds.
		Vector3 speed = Vector3.down * 0.11f;
		SwordHolderTrans.transform.position = new Vector3(0, 10.5f, 0f);

		// Degrees per second. The holder turns about the world Z axis, and the sword turns about
		// its own Y axis in the opposite sign.
		float holdSpinSpeed = 27f;
		float spinSpeed = -40f;

		// Never exits on its own; Unity stops the coroutine when this component's GameObject is
		// destroyed or deactivated.
		while (true) {
			SwordHolderTrans.transform.position += speed * Time.deltaTime;

			SwordHolderTrans.transform.Rotate(Vector3.forward, holdSpinSpeed * Time.deltaTime, Space.World);
			SwordTrans.transform.Rotate(Vector3.up, spinSpeed * Time.deltaTime, Space.Self);

			yield return null;
		}
	}

	private IEnumerator RoutineSkipCredits() {
		// Polls once per frame until Finish has set CreditsSkipped, whether from here or from the
		// scroll reaching its end.
		while (!CreditsSkipped) {
			if (InputManager.PauseWasPressed) {
				Finish(FadeSpeedType.Normal);
			}

			yield return null;
		}
	}

	private IEnumerator RoutineCreditsScroll() {
		// Vertical gaps in UI units from one line to the spawn position of the next: 44 after a
		// header or company, 42 between names in a group, and 130 after a section's last line.
		float headerSpacingToNext = 44f;
		float nameSpacingToNext = 42f;
		float nextTextSpacingOffset = 130f;

		List<CreditsTextEntry> textEntries = new List<CreditsTextEntry>();

		// Entries given no language default to English and use the Latin font; the others pass a
		// language so CreateCreditsEntry can load a matching font.
		textEntries.AddMultiple(new CreditsTextEntry[]{
			new CreditsTextEntry("Valfaris: Mecha Therion", CreditsTextEntry.CreditsTextType.Company, nextTextSpacingOffset),
			new CreditsTextEntry(XMLReader.GetText("CREDITS_InMemoryOf"), CreditsTextEntry.CreditsTextType.Header, headerSpacingToNext),
			new CreditsTextEntry("Sam Rowley", CreditsTextEntry.CreditsTextType.Name, nextTextSpacingOffset),

			new CreditsTextEntry(XMLReader.GetText("CREDITS_Developed"), CreditsTextEntry.CreditsTextType.Header, headerSpacingToNext),
			new CreditsTextEntry("~ Iron Heron ~", CreditsTextEntry.CreditsTextType.Company, headerSpacingToNext),
			new CreditsTextEntry("Peter Hale", CreditsTextEntry.CreditsTextType.Name, nameSpacingToNext),
			new CreditsTextEntry("Oliver Marsh", CreditsTextEntry.CreditsTextType.Name, nextTextSpacingOffset),

			new CreditsTextEntry(XMLReader.GetText("CREDITS_Music"), CreditsTextEntry.CreditsTextType.Header, headerSpacingToNext),
			new CreditsTextEntry("Dean Carver Holt", CreditsTextEntry.CreditsTextType.Name, nextTextSpacingOffset),

			new CreditsTextEntry(XMLReader.GetText("CREDITS_SoundEffects"), CreditsTextEntry.CreditsTextType.Header, headerSpacingToNext),
			new CreditsTextEntry("Luca Bernardi", CreditsTextEntry.CreditsTextType.Name, nextTextSpacingOffset),

			new CreditsTextEntry(XMLReader.GetText("CREDITS_AdditionalSupport"), CreditsTextEntry.CreditsTextType.Header, headerSpacingToNext),
			new CreditsTextEntry("Henry Waller", CreditsTextEntry.CreditsTextType.Name, nextTextSpacingOffset),

			new CreditsTextEntry(XMLReader.GetText("CREDITS_Admin"), CreditsTextEntry.CreditsTextType.Header, headerSpacingToNext),
			new CreditsTextEntry("Jo Fairfax", CreditsTextEntry.CreditsTextType.Name, nextTextSpacingOffset),

			new CreditsTextEntry(XMLReader.GetText("CREDITS_Localisation"), CreditsTextEntry.CreditsTextType.Header, headerSpacingToNext),
			new CreditsTextEntry("~ Polyglot Studio ~", CreditsTextEntry.CreditsTextType.Company, headerSpacingToNext),
			new CreditsTextEntry("Pablo Ruiz Ortega", CreditsTextEntry.CreditsTextType.Name, nameSpacingToNext),
			new CreditsTextEntry("Lucía Montes Ibáñez", CreditsTextEntry.CreditsTextType.Name, nameSpacingToNext),
			new CreditsTextEntry("Rui Costa Almeida", CreditsTextEntry.CreditsTextType.Name, nameSpacingToNext),
			new CreditsTextEntry("Bruno Tavares", CreditsTextEntry.CreditsTextType.Name, nameSpacingToNext),
			new CreditsTextEntry("林志明", CreditsTextEntry.CreditsTextType.Name, nameSpacingToNext, LanguageType.TraditionalChinese),
			new CreditsTextEntry("Amy Lin", CreditsTextEntry.CreditsTextType.Name, nameSpacingToNext),
			new CreditsTextEntry("Leo Zhao", CreditsTextEntry.CreditsTextType.Name, nameSpacingToNext),
			new CreditsTextEntry("王磊", CreditsTextEntry.CreditsTextType.Name, nameSpacingToNext, LanguageType.SimplifiedChinese),
			new CreditsTextEntry("Ольга Смирнова", CreditsTextEntry.CreditsTextType.Name, nameSpacingToNext, LanguageType.Russian),
			new CreditsTextEntry("Kenji Sato", CreditsTextEntry.CreditsTextType.Name, nameSpacingToNext),
			new CreditsTextEntry("Irina Volkova", CreditsTextEntry.CreditsTextType.Name, nameSpacingToNext),
			new CreditsTextEntry("Aiko Porter", CreditsTextEntry.CreditsTextType.Name, nameSpacingToNext),
			new CreditsTextEntry("Jonas Müller", CreditsTextEntry.CreditsTextType.Name, nameSpacingToNext),
			new CreditsTextEntry("Oleg Marchenko", CreditsTextEntry.CreditsTextType.Name, nameSpacingToNext),
			new CreditsTextEntry("Camille Durand", CreditsTextEntry.CreditsTextType.Name, nameSpacingToNext),
			new CreditsTextEntry("Giulia Ferraro", CreditsTextEntry.CreditsTextType.Name, nameSpacingToNext),
			new CreditsTextEntry("Chloe Martin", CreditsTextEntry.CreditsTextType.Name, nameSpacingToNext),
			new CreditsTextEntry("Piotr Kowalczyk", CreditsTextEntry.CreditsTextType.Name, nextTextSpacingOffset),

			new CreditsTextEntry(XMLReader.GetText("CREDITS_SpecialThanks"), CreditsTextEntry.CreditsTextType.Header, headerSpacingToNext),
			new CreditsTextEntry("NightOwl", CreditsTextEntry.CreditsTextType.Name, nameSpacingToNext),
			new CreditsTextEntry("Darius Karimi", CreditsTextEntry.CreditsTextType.Name, nameSpacingToNext),
			new CreditsTextEntry("Anders Holm", CreditsTextEntry.CreditsTextType.Name, nameSpacingToNext),
			new CreditsTextEntry("D'Arcy", CreditsTextEntry.CreditsTextType.Name, nameSpacingToNext),
			new CreditsTextEntry("Stefan \"Frost\" K.", CreditsTextEntry.CreditsTextType.Name, nameSpacingToNext),
			new CreditsTextEntry("Mark \"Duke Ember\" P.", CreditsTextEntry.CreditsTextType.Name, nextTextSpacingOffset),

			new CreditsTextEntry(XMLReader.GetText("CREDITS_Presented"), CreditsTextEntry.CreditsTextType.Header, headerSpacingToNext),
			new CreditsTextEntry("~ GOLDEN KITE ~", CreditsTextEntry.CreditsTextType.Company, headerSpacingToNext),
			new CreditsTextEntry("Sam Rowley", CreditsTextEntry.CreditsTextType.Name, nameSpacingToNext),
			new CreditsTextEntry("Emma Rowley", CreditsTextEntry.CreditsTextType.Name, nameSpacingToNext),
			new CreditsTextEntry("Rob Fuller", CreditsTextEntry.CreditsTextType.Name, nameSpacingToNext),
			new CreditsTextEntry("Ian Parks", CreditsTextEntry.CreditsTextType.Name, nameSpacingToNext),
			new CreditsTextEntry("Greg Lowe", CreditsTextEntry.CreditsTextType.Name, nameSpacingToNext),
			new CreditsTextEntry("Cole Benson", CreditsTextEntry.CreditsTextType.Name, nameSpacingToNext),
			new CreditsTextEntry("Laura Kent", CreditsTextEntry.CreditsTextType.Name, nameSpacingToNext),
			new CreditsTextEntry("Paul Hendry", CreditsTextEntry.CreditsTextType.Name, nameSpacingToNext),
			new CreditsTextEntry("Neil Garrow", CreditsTextEntry.CreditsTextType.Name, nextTextSpacingOffset)
		});

		bool hasFinished = false;
		// Lines spawn at y -400 and are destroyed above y 480, so at 45 units per second each line
		// takes 880 / 45, about 19.6 seconds, to cross.
		float textStartY = -400;
		float textEndY = 480;

		bool finalEntryPassedEnd = false;
		// Once every entry has spawned, the scene ends when the last line rises past y 200, before
		// it reaches the destroy height.
		float finalEntryY = 200;

		CreditsTextEntry entryCurrent = textEntries[0];
		List<UIText> textList = new List<UIText>();
		List<UIText> removeList = new List<UIText>();
		UIText textCurrent = CreateCreditsEntry(entryCurrent, textStartY);
		textList.Add(textCurrent);

		float scrollSpeed = 45f;

		while (true) {
			// Move all text entries
			removeList.Clear();

			foreach (UIText text in textList) {
				text.SetPosition(text.Position + Vector2.up * scrollSpeed * Time.deltaTime);

				// See if text is offscreen
				if (text.Position.y > textEndY) {
					// Removal waits for the second loop, because removing from textList inside its
					// own foreach would throw.
					removeList.Add(text);
				}
			}

			// Remove text entries that are offscreen
			foreach (UIText textToRemove in removeList) {
				textList.Remove(textToRemove);
				Destroy(textToRemove.gameObject);
			}

			// See if next text entry should be created
			if (!hasFinished) {
				// The next line spawns once the current one has risen by its spacing. It is placed
				// at the current position minus that spacing, so frame overshoot is kept and the
				// gaps stay exact. Example: with spacing 44 the threshold is -356; if a frame
				// leaves the line at -355, the next line spawns at -399.
				if (textCurrent.Position.y >= textStartY + entryCurrent.SpacingToNext) {
					float posY = textCurrent.Position.y;
					float spacingToNext = entryCurrent.SpacingToNext;

					textEntries.RemoveAt(0);

					if (textEntries.Count > 0) {
						entryCurrent = textEntries[0];
						textCurrent = CreateCreditsEntry(entryCurrent, posY - spacingToNext);
						textList.Add(textCurrent);
					}
					else {
						hasFinished = true;
					}
				}
			}
			else {
				if (!finalEntryPassedEnd) {
					// The flag keeps Finish from being called every frame after the threshold.
					// Scrolling continues while the fade runs.
					if (textCurrent.Position.y > finalEntryY) {
						finalEntryPassedEnd = true;
						Finish(FadeSpeedType.SuperSlow);
					}
				}
			}

			yield return null;
		}
	}

	private UIText CreateCreditsEntry(CreditsTextEntry textEntry, float posY) {
		UIText text = UISystem.CreateText("", UISystem.transform, new Vector2(0, posY), new Vector2(0.5f, 0.5f), TextColourType.Red);
		text.TextMesh.text = textEntry.Str;

		// Names and companies get large small-caps text in a font that matches their language.
		// Headers only get normal size and keep the font CreateText gave them.
		switch (textEntry.TextType) {
			case CreditsTextEntry.CreditsTextType.Name:
			case CreditsTextEntry.CreditsTextType.Company:
				text.SetFontSize(FontSizeType.Large);

				if (textEntry.LanguageType == LanguageType.English) {
					text.SetToLatinFont();
				}
				else {
					text.TextMesh.font = XMLReader.GetForLanguage(textEntry.LanguageType);
				}

				text.TextMesh.fontStyle = TMPro.FontStyles.SmallCaps;
				break;
			case CreditsTextEntry.CreditsTextType.Header:
				text.SetFontSize(FontSizeType.Normal);
				break;
		}

		text.FadeIn(1f);

		return text;
	}

	/// <summary>
	/// Only the first call has any effect. It marks the game as complete, then jumps to the
	/// mission-complete scene if the save slot has at least one clear-stats record, and otherwise
	/// to the title scene.
	/// </summary>
	private void Finish(FadeSpeedType fadeSpeed) {
		if (!CreditsSkipped) {
			CurrentGameData.MissionCompleteType = MissionCompleteSceneType.GameComplete;

			if (GameSaver.CheckCompletionData(CurrentGameData.SaveSlot, out List<GameClearStatsData> clearStats, out _) && clearStats.Count > 0) {
				JumpToScene(Constants.Scenes.MissionComplete, fadeSpeed, false, false);
			}
			else {
				JumpToScene(Constants.Scenes.Title, fadeSpeed, false, true);
			}

			CreditsSkipped = true;
		}
	}

	/// <summary>
	/// One credit line: its text, its style, the gap to the next line's spawn, and the language
	/// used to pick a font.
	/// </summary>
	private struct CreditsTextEntry {
		public string Str;
		public CreditsTextType TextType;
		public float SpacingToNext;
		public LanguageType LanguageType;

		public CreditsTextEntry(string str, CreditsTextType type, float spacingToNext, LanguageType languageType = LanguageType.English) {
			Str = str;
			TextType = type;
			SpacingToNext = spacingToNext;
			LanguageType = languageType;
		}

		public enum CreditsTextType {
			Name,
			Header,
			Company
		}
	}
}
