/*
 * Shows one sticker tile: either a sprite tinted with the data's colour or a 3D model, with an
 * optional label, an optional skill-requirement icon and a hover tooltip. SetStickerData switches
 * the tile between these layouts, and OnDisable hides any tooltip it opened, so a tile that is
 * disabled or pooled leaves none behind.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using Vectrosity;

public class Sticker : UIObject, IPointerEnterHandler, IPointerExitHandler {

	private ImageWrapper image;
	private ModelWrapper model;
	private TextWrapper text;
	private ImageWrapper skillReq;

	/// <summary>
	/// White with zero alpha, used to hide the sprite while the model is shown.
	/// </summary>
	private static Color Transparent = Utility.ColorFromHex(0xffffff00);

	private const float StartTextX = 0.15f;
	private const float EndText = 1;
	private const float StartTextY = 0f;
	private const float EndTextY = 0.5f;
	private const float StartTextXFull = 0f;
	private const float StartImageX = 0.1f;
	private const float EndImageX = 0.75f;
	private const float StartImageY = 0.35f;
	private const float EndImageY = 0.90f;
	private const float EndFullImageX = 0.9f;
	private const float StartFullImageY = 0.1f;

	private string tooltip;

	public override void CreateUI() {
		Add(out image)
			.Anchor(new Vector2(StartImageX, StartImageY), new Vector2(EndImageX, EndImageY))
		.Finish();
		Add(out model)
			.Anchor(new Vector2(0, 0), new Vector2(1, 1))
		.Finish();
		Add(out text)
			.Alignment(TextAlignmentOptions.Midline)
			.Anchor(new Vector2(StartTextX, StartTextY), new Vector2(EndText, EndTextY))
			.Z(-20)
		.Finish();
		Add(out skillReq)
			.Anchor(new Vector2(0.55f, 0.55f), new Vector2(1, 1))
			.Z(-20)
		.Finish();
	}

	public override void Style() {
	}

	internal void SetStickerData(StickerData s) {
		if (s.image != null) {
			// image
			image.Image(s.image);
			image.Color(s.color);
			model.Clear();
			model.gameObject.SetActive(false);
		}
		else {
			model.Model(s.model);
			model.gameObject.SetActive(true);
			image.Clear();
			image.Color(Transparent);
		}
		// text
		if (s.label != null) {
			text.Text(s.label);
			// Labels of five or more visible characters span from the left edge and align right;
			// shorter ones start at StartTextX and stay centred.
			if (s.label.GetLengthWithoutFormatting() >= 5) {
				text.Alignment(TextAlignmentOptions.MidlineRight)
					.Anchor(0, 1, 0, 0.5f);
			}
			else {
				text.Alignment(TextAlignmentOptions.Midline)
					.Anchor(StartTextX, 1, 0, 0.5f);
			}
			image.Anchor(new Vector2(0.1f, StartImageY), new Vector2(EndImageX, EndImageY));
		}
		else {
			text.Text(string.Empty);
			// Without a label the sprite takes the inner 80% of the tile.
			image.Anchor(new Vector2(0.1f, 0.1f), new Vector2(0.9f, 0.9f));
		}
		if (s.skillReq != SkillReq.None) {
			// The icon sprite is named from the requirement's enum name.
			skillReq.Image("skill_" + s.skillReq);
			skillReq.gameObject.SetActive(true);
		}
		else {
			skillReq.gameObject.SetActive(false);
		}
		tooltip = s.tooltip;
	}

	public Sticker SetMaskable(bool maskable) {
		model.SetMaskable(maskable);
		return this;
	}

	public void OnPointerEnter(PointerEventData eventData) {
		if (tooltip != null) {
			SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipNow(tooltip, this);
			SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("hover_stat_grid"));
		}
	}

	public void OnPointerExit(PointerEventData eventData) {
		if (tooltip != null) {
			// Also runs from OnDisable, where the Backbone instance may already be gone.
			if (SingletonPrefab<Backbone>.instance != null) {
				SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltip(this);
			}
		}
	}

	protected override void OnDisable() {
		OnPointerExit(null);
	}
}
