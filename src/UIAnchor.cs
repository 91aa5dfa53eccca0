/// <summary>
/// Where an element sits in its parent: one vertical flag (Upper, Middle, Lower or FillY) and one
/// horizontal flag (Left, Center, Right or FillX). UIKit.GetAnchorMin/Max read the flags; the
/// named positions are their combinations, several under more than one spelling.
/// </summary>
[System.Flags]
public enum UIAnchor {
	Upper = 1,
	Middle = 2,
	Lower = 4,
	FillY = 8,
	Left = 16,
	Center = 32,
	Right = 64,
	FillX = 128,

	TopLeft = Upper | Left,
	// Stretched down the left edge (OnceLayoutHorizontal's columns, placed along from there).
	UpperLeft = FillY | Left,
	TopCenter = Upper | Center,
	TopCentre = TopCenter,
	TOP_CENTER = TopCenter,
	TopRight = Upper | Right,

	MiddleLeft = Middle | Left,
	MidLeft = MiddleLeft,
	CenterLeft = MiddleLeft,
	CentreLeft = MiddleLeft,
	LeftCenter = MiddleLeft,
	MIDDLE_LEFT = MiddleLeft,
	MiddleCenter = Middle | Center,
	Centre = MiddleCenter,
	MidlineCenter = MiddleCenter,
	MIDDLE_CENTER = MiddleCenter,
	MiddleRight = Middle | Right,
	MidRight = MiddleRight,
	CenterRight = MiddleRight,
	MIDDLE_RIGHT = MiddleRight,

	BottomLeft = Lower | Left,
	BotLeft = BottomLeft,
	// OnceLayout's rows: stacked down from its top edge and stretched across it.
	LowerLeft = Upper | FillX,
	BottomCenter = Lower | Center,
	BottomCentre = BottomCenter,
	BotCenter = BottomCenter,
	LowerCenter = BottomCenter,
	BOTTOM_CENTER = BottomCenter,
	BottomRight = Lower | Right,

	Stretch = FillY | FillX,
	StretchAll = Stretch,
	FullStretch = Stretch,
	Fill = Stretch,
	WholeWideInside = Stretch,
	WholeTallInside = Stretch,

	HorStretchTop = Upper | FillX,
	TopStretch = HorStretchTop,
	TopFull = HorStretchTop,
	Top = HorStretchTop,
	// GeneralOptions' dropdown rows, re-anchored after OnceLayout placed them from its top: they keep
	// that row, stretched across (measured from the middle they lay ~540 px below their labels).
	HorStretchMiddle = Upper | FillX,
	BottomStretch = Lower | FillX,
	StretchBottom = BottomStretch,
	BottomFull = BottomStretch,
	// The buttons' labels, on graphics and models: the whole button, so a centred label is centred
	// in it and the label's counterToggleOnColor stands on the toggleOnColor of the on graphic.
	BotStretch = Stretch,

	// DropdownWrapper's header, list and items: stretched across from the top, as wide as the
	// dropdown and as high as their own content or Height.
	StretchLeft = Upper | FillX,
	VertStretchCenter = FillY | Center,
	CenterStretch = VertStretchCenter
}
