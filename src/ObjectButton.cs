using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A button showing one object or spec: its model, or an image for a slot with neither, and its
/// name below. The click and hover callbacks get the object shown (null for an empty slot). The
/// Data it shows is built on the model thread and compares by value, so a row can skip redrawing
/// buttons whose data is unchanged.
/// </summary>
public class ObjectButton : FlatModelButton {
	ImageWrapper icon;
	ImageWrapper tick;
	Data data;
	bool noText;
	ColorBlock styleColors;

	Action<ObjectData> onClick;
	Action<ObjectData> onRightClick;
	Action<ObjectData> onHoverOver;
	Action<ObjectData> onHoverOut;
	Action<Data> onClickFullData;

	public override void CreateUI() {
		OpenStyle(StyleSheet.ObjectButton);
		base.CreateUI();
		Add(out icon).Anchor(UIAnchor.Stretch).Offset(8).Finish();
		Add(out tick).Image("tick", 0.5f).Anchor(UIAnchor.TopRight).Pivot(UIAnchor.TopRight).Width(20).Height(20).Finish();
		CloseStyle();
		icon.image.raycastTarget = false;
		icon.gameObject.SetActive(false);
		tick.gameObject.SetActive(false);
		base.OnClick(() => {
			if (onClick != null) {
				onClick(GetObject());
			}
			if (onClickFullData != null) {
				onClickFullData(data);
			}
		});
		base.OnRightClick(() => {
			if (onRightClick != null) {
				onRightClick(GetObject());
			}
		});
		base.OnHoverOver(() => {
			if (onHoverOver != null) {
				onHoverOver(GetObject());
			}
		});
		base.OnHoverOut(() => {
			if (onHoverOut != null) {
				onHoverOut(GetObject());
			}
		});
	}

	public override void Style() {
		base.Style();
		styleColors = style.buttonColorBlock;
	}

	ObjectData GetObject() {
		return data == null ? null : data.o;
	}

	public ObjectButton OnClick(Action<ObjectData> onClick) {
		this.onClick += onClick;
		return this;
	}

	public ObjectButton OnClickFullData(Action<Data> onClick) {
		onClickFullData += onClick;
		return this;
	}

	public ObjectButton OnRightClick(Action<ObjectData> onRightClick) {
		this.onRightClick += onRightClick;
		return this;
	}

	public ObjectButton OnHoverOver(Action<ObjectData> onHoverOver) {
		this.onHoverOver += onHoverOver;
		return this;
	}

	public ObjectButton OnHoverOut(Action<ObjectData> onHoverOut) {
		this.onHoverOut += onHoverOut;
		return this;
	}

	/// <summary>
	/// The model then fills the whole button.
	/// </summary>
	public ObjectButton RemoveText() {
		noText = true;
		textWrapper.gameObject.SetActive(false);
		model.Anchor(UIAnchor.Stretch);
		return this;
	}

	/// <summary>
	/// reloadModel draws the object's model again even when it is the one already shown, so
	/// changes to its looks show.
	/// </summary>
	public void SetData(Data data, bool reloadModel = false) {
		this.data = data;
		if (data.o != null) {
			if (reloadModel) {
				model.Model(data.o.GetSpec());
			}
			Model(data.o);
		} else if (data.spec != null) {
			model.Model(data.spec);
		} else {
			Clear();
		}
		if (data.o != null || data.spec != null) {
			if (data.desaturate) {
				Desaturate();
			} else {
				Resaturate();
			}
		}

		if (data.image != null) {
			icon.Image(data.image);
			icon.gameObject.SetActive(true);
		} else {
			icon.gameObject.SetActive(false);
		}
		SetIconColor(false);

		if (!noText) {
			textWrapper.gameObject.SetActive(!data.hideText);
			Text(data.name);
		}
		tick.gameObject.SetActive(data.addTick);

		ColorBlock colors = styleColors;
		if (data.highlight) {
			colors.normalColor = colors.highlightedColor;
		}
		colors.normalColor = colors.normalColor.SetAlpha(colors.normalColor.a * data.alpha);
		SetColorBlock(colors);
	}

	void SetIconColor(bool hover) {
		if (data == null || data.imageBlock.Equals(default(ColorBlock))) {
			icon.Color(Color.white);
		} else {
			icon.Color(hover ? data.imageBlock.highlightedColor : data.imageBlock.normalColor);
		}
	}

	public override void OnPointerEnter(PointerEventData eventData) {
		base.OnPointerEnter(eventData);
		SetIconColor(true);
	}

	public override void OnPointerExit(PointerEventData eventData) {
		base.OnPointerExit(eventData);
		SetIconColor(false);
	}

	/// <summary>
	/// What one button shows. manualOrder sorts the buttons of a grid (ties keep their order).
	/// </summary>
	public class Data : IEquatable<Data> {
		public ObjectData o;
		public ObjectSpec spec;
		public string id;
		public string name;
		public string image;
		public int manualOrder;
		public bool hideText;
		public float alpha = 1f;
		public ColorBlock imageBlock;
		public bool highlight;
		public bool desaturate;
		public bool addTick;
		public int mood;

		public Data() {
		}

		/// <summary>
		/// Reads the object, so it is made on the model thread.
		/// </summary>
		public Data(ObjectData o) {
			this.o = o;
			spec = o.GetSpec();
			id = o.uid.ToString();
			name = o.name;
		}

		public Data(ObjectSpec spec) {
			this.spec = spec;
			id = spec.id;
			name = SS.Get(spec.GetModifiedId());
		}

		/// <summary>
		/// An empty slot, labelled.
		/// </summary>
		public Data(string label) {
			name = label;
		}

		public void SetManualOrder(int order) {
			manualOrder = order;
		}

		public bool Equals(Data other) {
			if (other == null) {
				return false;
			}
			return o == other.o && spec == other.spec && id == other.id && name == other.name && image == other.image && manualOrder == other.manualOrder && hideText == other.hideText && alpha == other.alpha && imageBlock.Equals(other.imageBlock) && highlight == other.highlight && desaturate == other.desaturate && addTick == other.addTick && mood == other.mood;
		}

		public override bool Equals(object obj) {
			return Equals(obj as Data);
		}

		public override int GetHashCode() {
			int hash = 17;
			hash = hash * 23 + (o == null ? 0 : o.uid);
			hash = hash * 23 + (spec == null ? 0 : spec.id.GetHashCode());
			hash = hash * 23 + (name == null ? 0 : name.GetHashCode());
			hash = hash * 23 + (image == null ? 0 : image.GetHashCode());
			hash = hash * 23 + manualOrder;
			hash = hash * 23 + (highlight ? 1 : 0) + (desaturate ? 2 : 0) + (addTick ? 4 : 0) + (hideText ? 8 : 0);
			return hash;
		}
	}
}
