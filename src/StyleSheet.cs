/*
 * Registers the game's named UI styles with UIKit. Init makes one AddStyle call per entry. Each
 * call pairs a key string from the public static fields below with a Style built by chaining
 * setters on Style.New(). The keys are plain field initializers, so the language fills them in
 * before Init first reads them, and AddStyle receives whatever each field holds at that moment.
 * Global is the only entry that calls SetFont, and most of the other entries set just a few
 * properties each. The class keeps no state beyond the key strings.
 */
using UnityEngine;
using UnityEngine.UI;
using Vectrosity;

	/// <summary>
	/// Static and never instantiated. Its one method is Init, and its fields are public and neither
	/// const nor readonly, so any code can replace a key string either before or after
	/// registration.
	/// </summary>
	public static class StyleSheet
	{
		/// <summary>
		/// The AddStyle calls share nothing but literal values and Color constants, and no entry
		/// refers to another entry's Style object. Entries can therefore be added, removed or
		/// reordered one at a time without affecting the rest.
		/// </summary>
		public static void Init()
		{
			// Global is the fullest definition in the method. It sets bold, small caps and all
			// caps off, picks a font and a material, sets all three color blocks plus a plain font
			// color, sizes, border 0, a sound id, zero char and word spacing, and wrap on.
			UIKit.AddStyle(Global, Style.New()
				.SetFontBold(false)
				.SetFontSmallCaps(false)
				.SetFontAllCaps(false)
				.SetFont("_normal")
				.SetFontMaterial("_Standard")
				.SetButtonColorBlock(0x051B2552, 0xFFAE00FF, 0xFFAE00FF)
				.SetFontColorBlock(0x65C0FFFF, 0x043749FF, 0x043749FF)
				.SetIconColorBlock(0xFFFFFFFF, 0x043749FF, 0x043749FF)
				.SetFontSize(16f)
				.SetMaxFontSize(100)
				.SetMinFontSize(6)
				.SetButtonBorder(0)
				.SetFontColor(Color.white)
                .SetSoundId("default")
                .SetCharSpacing(0f)
                .SetWordSpacing(0f)
                .SetFontWrap(true));
				
			// Bold, NoBackground, AllCaps and WhiteIcon each consist of a single setter call.
			// Nothing in this class combines them with any other entry.
			UIKit.AddStyle(Bold, Style.New()
				.SetFontBold(true));
			
			// The same 0x00 literal recurs as the button block values of BackgroundBarBottom,
			// CollapsibleHeading, InfoButton and several other button entries.
			UIKit.AddStyle(NoBackground, Style.New()
				.SetBackgroundColor(0x00));
			
			UIKit.AddStyle(AllCaps, Style.New()
				.SetFontAllCaps(true));
			
			UIKit.AddStyle(WhiteIcon, Style.New()
				.SetIconColorBlock(0xFFFFFFFF,0xFFFFFFFF,0xFFFFFFFF));

			// MainMenu repeats Global's three color blocks value for value, so a change to that
			// base combination has to be made in both entries. It adds toggle-on and
			// counter-toggle-on colors, the "_Bold" material, size 18 capped at 18 and its own
			// sound id.
			UIKit.AddStyle(MainMenu, Style.New()
				.SetBackgroundColor(0x52)
				.SetFontMaterial("_Bold")
				.SetFontSize(18f)
				.SetMaxFontSize(18)
				.SetMinFontSize(6)
				.SetFontColor(0x65C0FFFF)
				.SetButtonColorBlock(0x051B2552, 0xFFAE00FF, 0xFFAE00FF)
				.SetFontColorBlock(0x65C0FFFF, 0x043749FF, 0x043749FF)
				.SetIconColorBlock(0xFFFFFFFF, 0x043749FF, 0x043749FF)
				.SetToggleOnColor(0xFFAE00FF)
				.SetCounterToggleOnColor(0x043749FF)
				.SetSoundId("main_menu"));
			
			// Its content is identical to AllCaps, but it is registered under a separate key, so
			// either one can later diverge without touching users of the other.
			UIKit.AddStyle(MainMenuButtons, Style.New()
				.SetFontAllCaps(true));
			
			// The 0x52 background is shared with MainMenu and BackgroundBarBottom.
			UIKit.AddStyle(BackgroundBarTop, Style.New()
				.SetBackgroundColor(0x52));
			
			// The font block repeats one value three times, so this entry's text color stays the
			// same across all three slots. Only the icon block varies between its first value and
			// the other two.
			UIKit.AddStyle(BackgroundBarBottom, Style.New()
				.SetBackgroundColor(0x52)
				.SetButtonColorBlock(0x00, 0x00, 0x00)
				.SetFontColorBlock(0x65C0FFFF, 0x65C0FFFF, 0x65C0FFFF)
				.SetIconColorBlock(0xFFFFFFFF, 0xFFAE00FF, 0xFFAE00FF));
			
			
			// MainMenuTabs passes the same button block as OutlineButton, but it has no font block
			// and no border.
			UIKit.AddStyle(MainMenuTabs, Style.New()
				.SetBackgroundColor(0x45)
				.SetForegroundColor(0xFFFFFF0D)
				.SetButtonColorBlock(0x65C0FFFF, 0xFFAE00FF, 0xFFAE00FF));
			
			UIKit.AddStyle(OptionsMenuLabels, Style.New()
				.SetFontColor(Color.white));
			
			// OptionsDropdown and WindowDropdown are near twins. They share the font color, icon
			// block, font block, toggle colors, 0x2A background, caps and SetFontSize(-1). They
			// differ only in the first button-block value, WindowDropdown's foreground color, and
			// a max size of 17 versus 15.
			UIKit.AddStyle(OptionsDropdown, Style.New()
				.SetFontColor(0x65C0FFFF)
				.SetButtonColorBlock(0x081922F0, 0x000000FF, 0xFFAE00FF)
				.SetIconColorBlock(0x65C0FFFF, 0xFFB300FF, 0xFFB300FF)
				.SetFontColorBlock(0x65C0FFFF, 0xFFB300FF, 0x072535FF)
				.SetBackgroundColor(0x2A)
				.SetToggleOnColor(0xFFAE00FF)
				.SetCounterToggleOnColor(0x072535FF)
				.SetFontAllCaps(true)
				.SetFontSize(-1)
				.SetMaxFontSize(17)
			);
			
			// OptionsSlider and WindowSlider share caps, size 13, the foreground color and an
			// all-white icon block. They differ only in background and toggle-on color.
			UIKit.AddStyle(OptionsSlider, Style.New()
				.SetFontAllCaps(true)
				.SetFontSize(13)
				.SetBackgroundColor(0xFFFFFF4D)
				.SetForegroundColor(0x0D2E44FF)
				.SetToggleOnColor(0xFFFFFFFF)
				.SetIconColorBlock(0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF));
			
			// The background repeats the first button-block value, a pairing that ModItem also
			// uses.
			UIKit.AddStyle(SaveItem, Style.New()
				.SetBackgroundColor(0xFFFFFF04)
				.SetButtonColorBlock(0xFFFFFF04, 0x6D, 0xFFAE00FF)
				.SetFontColorBlock(0xFFFFFF99, 0x043749FF, 0x043749FF));
			
			// SaveTitleText sets caps and size 22 with no max, unlike most fixed sizes in this
			// method, which come paired with an equal SetMaxFontSize.
			UIKit.AddStyle(SaveTitleText, Style.New()
				.SetFontAllCaps(true)
				.SetFontSize(22f));
			
			// workshop menu
			UIKit.AddStyle(ModItem, Style.New()
				.SetBackgroundColor(0xFFFFFF04)
				.SetButtonColorBlock(0xFFFFFF04, 0x65C0FF11, 0x65C0FF22)
				.SetToggleOnColor(0x65C0FF22)
				.SetCounterToggleOnColor(0xFFFFFFFF)
				.SetFontColorBlock(0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF)
			);
			
			// ToggleAllModsButton sets only a font color, and no other entry in the method uses
			// that literal.
			UIKit.AddStyle(ToggleAllModsButton, Style.New()
				.SetFontColor(0xFFE965FF));
			
			UIKit.AddStyle(ModTitleText, Style.New()
				.SetFontAllCaps(true)
				.SetFontSize(16f));
			
			// OpenInWorkshop uses the same blank-button pattern as MessageReply: a 0x00 button
			// block, the 0x65C0FFFF font color and a font block that changes only in its last two
			// slots.
			UIKit.AddStyle(OpenInWorkshop, Style.New()
				.SetFontAllCaps(true)
				.SetFontSize(14f)
				.SetButtonColorBlock(0x00, 0x00, 0x00)
				.SetFontColorBlock(0x65C0FFFF, 0xFFAE00FF, 0xFFAE00FF)
				.SetIconColorBlock(0x65C0FFFF, 0xFFAE00FF, 0xFFAE00FF)
				.SetFontColor(0x65C0FFFF)
			);
			
			UIKit.AddStyle(OpenWorkshop, Style.New()
				.SetFontSize(18f)
			);
			
			// The icon block literals here have six hex digits, while the other icon blocks in the
			// method use eight. They are passed through unchanged.
			UIKit.AddStyle(ModCheckbox, Style.New()
				.SetButtonColorBlock(0xFFFFFF04, 0xFFFFFF0E, 0xFFFFFF19)
				.SetIconColorBlock(0xFFFFFF, 0xFFFFFF, 0xFFFFFF)
			);
			
			// ModUnoptimisedIcon registers only a background color.
			UIKit.AddStyle(ModUnoptimisedIcon, Style.New()
				.SetBackgroundColor(0xD3644EFF));
			
			UIKit.AddStyle(ModInfoMainText, Style.New()
				.SetFontColor(0xFFFFFFFF)
			);
			
			UIKit.AddStyle(DragLine, Style.New()
				.SetBackgroundColor(0x65C0FFFF)
			);
			
			// SaveDetailsText passes its size as an int, 17, and repeats the 0xFFFFFF99 literal
			// that SaveItem uses in its font block.
			UIKit.AddStyle(SaveDetailsText, Style.New()
				.SetFontSize(17)
				.SetFontColor(0xFFFFFF99)
			);
			
			// SaveLoadTitle uses the same char spacing 33 and word spacing 12 as
			// RatingSummaryTitle, with size 30 against that entry's 26.
			UIKit.AddStyle(SaveLoadTitle, Style.New()
				.SetFontSize(30)
				.SetCharSpacing(33f)
				.SetWordSpacing(12f)
			);

			// DeleteSaveButton keeps the button block's first value at 0x00 while the other two
			// match the orange-valued slots used throughout.
			UIKit.AddStyle(DeleteSaveButton, Style.New()
				.SetButtonColorBlock(0x00, 0xFFAE00FF, 0xFFAE00FF)
				.SetIconColorBlock(0x0065C0FF, 0xFFFFFFFF, 0xFFFFFFFF)
				);
			
			// JsonBox sets only a background, using a short two-digit literal like
			// DarkerBackground's 0x80.
			UIKit.AddStyle(JsonBox, Style.New()
				.SetBackgroundColor(0x22)
				);
			
			// The font color and the first font-block value are the same literal, so the text
			// starts with the same value whichever of the two setters a component reads.
			UIKit.AddStyle(ReverseButton, Style.New()
				.SetFontSize(23f)
				.SetFontColorBlock(0xFFAE00FF, 0x043749FF, 0x043749FF)
				.SetFontColor(0xFFAE00FF)
				);
			
			UIKit.AddStyle(AddFieldButton, Style.New()
				.SetFontSize(15f)
				);
			
			UIKit.AddStyle(DarkerBackground, Style.New()
				.SetBackgroundColor(0x80)
				);

			// KeyAssignmentEscapeTooltip fixes the size at 16 with an equal cap. It adds caps and
			// a 0xC7 background.
			UIKit.AddStyle(KeyAssignmentEscapeTooltip, Style.New()
				.SetFontSize(16f)
				.SetMaxFontSize(16)
				.SetFontAllCaps(true)
				.SetBackgroundColor(0xC7));

			// LevelItemText and LevelItemDesc share the "_Outline" material and char spacing 5.
			// LevelItemText uses SetFontSize(-1f) with a max of 23, while LevelItemDesc uses a
			// fixed 20.
			UIKit.AddStyle(LevelItemText, Style.New()
				.SetFontSize(-1f)
				.SetMaxFontSize(23)
				.SetFontMaterial("_Outline")
				.SetFontColor(0xFFC64BFF)
				.SetCharSpacing(5f));

			// LevelItemBackground and LevelItemOverlay each set only a background, with different
			// literals.
			UIKit.AddStyle(LevelItemBackground, Style.New()
				.SetBackgroundColor(0x0072ABE3));

			UIKit.AddStyle(LevelItemDesc, Style.New()
				.SetFontMaterial("_Outline")
				.SetFontSize(20f)
				.SetMaxFontSize(20)
				.SetCharSpacing(5f)
				.SetFontColor(Color.white));

			UIKit.AddStyle(LevelItemOverlay, Style.New()
				.SetBackgroundColor(0x98));

			// 14.4 is one of the few fractional char spacings in the method, alongside 20.6 and
			// 9.96.
			UIKit.AddStyle(DifficultyTitle, Style.New()
				.SetFontSize(-1f)
				.SetMaxFontSize(16)
				.SetBackgroundColor(0x4C)
				.SetFontColor(0xEEAA31FF)
				.SetCharSpacing(14.4f));

			// DifficultyButtons and SandboxButton share caps and the 0x000F1A6F button block.
			// DifficultyButtons uses -1f capped at 16, while SandboxButton uses a fixed 16 with no
			// cap.
			UIKit.AddStyle(DifficultyButtons, Style.New()
				.SetFontSize(-1f)
				.SetMaxFontSize(16)
				.SetFontAllCaps(true)
				.SetButtonColorBlock(0x000F1A6F, 0xFFAE00FF, 0xFFAE00FF));

			UIKit.AddStyle(SandboxButton, Style.New()
				.SetFontAllCaps(true)
				.SetButtonColorBlock(0x000F1A6F, 0xFFAE00FF, 0xFFAE00FF)
				.SetFontSize(16));

			// UploadToWorkshop and UploadProgress share size 24 and the "_Light" material. Only
			// UploadToWorkshop adds caps and a button block.
			UIKit.AddStyle(UploadToWorkshop, Style.New()
				.SetFontAllCaps(true)
				.SetButtonColorBlock(0x80, 0xFFAE00FF, 0xFFAE00FF)
				.SetFontSize(24)
				.SetFontMaterial("_Light"));
			
			UIKit.AddStyle(UploadProgress, Style.New()
				.SetFontSize(24)
				.SetFontMaterial("_Light"));

			// GameUI sets size and max together at 24, a button block whose last two values
			// SkillBar also uses, and a foreground color that several scroll and table entries
			// repeat.
			UIKit.AddStyle(GameUI, Style.New()
				.SetFontMaterial("_Bold")
				.SetFontSize(24f)
				.SetMaxFontSize(24)
				
				.SetButtonColorBlock(0x0D0D0D99, 0xFF9100EE, 0xFFB047EE)
				.SetFontColorBlock(0x65C0FFFF, 0x043749FF, 0x043749FF)
				.SetToggleOnColor(0xFF9100FF)
				.SetBackgroundColor(0x0D0D0DAA)
				.SetCounterToggleOnColor(0x072535FF)
				.SetForegroundColor(0x0928363B)
				);

			// MiniTitle's background literal reappears in CostBuildInfo.
			UIKit.AddStyle(MiniTitle, Style.New()
				.SetFontSize(12f)
				.SetMaxFontSize(12)
				.SetFontColor(0xFFFFFF89)
				.SetBackgroundColor(0xFFFFFF31)
				);
			
			UIKit.AddStyle(MiniMiniTitle, Style.New()
				.SetFontSize(13f)
				.SetMaxFontSize(13)
				.SetFontColor(0xA2B8C7FF));

			// StatColumns reuses MiniTitle's and ObjectWindowType's 0xFFFFFF89 literal, but as a
			// background rather than a font color.
			UIKit.AddStyle(StatColumns, Style.New()
				.SetFontColor(0xFFFFFFFF)
				.SetBackgroundColor(0xFFFFFF89)
			);

			// OutlineButton, ResearchNextButton, HireButton, DaySummaryBottomBar and
			// ConfirmationDialogButtons all pair SetButtonBorder(2) with the same button and font
			// blocks, and Global is the only entry that sets border 0. A change to that shared
			// combination has to be repeated in all five.
			UIKit.AddStyle(OutlineButton, Style.New()
				.SetFontColor(0x65C0FFFF)
				.SetButtonColorBlock(0x65C0FFFF, 0xFFAE00FF, 0xFFAE00FF)
				.SetFontColorBlock(0x65C0FFFF, 0xFFAE00FF, 0xFFAE00FF)
				.SetButtonBorder(2)
			);

			UIKit.AddStyle(GameBar, Style.New()
				.SetFontSize(22f)
				.SetMaxFontSize(22)
			);

			// ResourcesBackground and DateAndTimeControls both use 0xD4 as their background, and
			// MessageButton uses the same value for all three button-block slots.
			UIKit.AddStyle(ResourcesBackground, Style.New()
				.SetBackgroundColor(0xD4)
			);

			UIKit.AddStyle(ResourceDivider, Style.New()
				.SetBackgroundColor(0x16455CFF)
				);

			// ContextPanel's background literal is shared with GameBarButtons and
			// ObjectiveAbandonButton.
			UIKit.AddStyle(ContextPanel, Style.New()
				.SetBackgroundColor(0x020A0ED4)
				);

			// 0XD4 with a capital X is the same hexadecimal literal syntax as 0xD4, so these
			// values are ordinary ints.
			UIKit.AddStyle(DateAndTimeControls, Style.New()
				.SetFontSize(-1f)
				.SetMaxFontSize(20)
				.SetBackgroundColor(0XD4)
				.SetButtonColorBlock(0XD4, 0XF0, 0XF0)
				.SetIconColorBlock(0x65C0FFFF, 0xFFAE00FF, 0xFFAE00FF)
				.SetFontColorBlock(0xFFFFFFFF, 0xFFAE00FF, 0xFFAE00FF)
				);

			// GameBarButtons uses the same background literal as the first button-block value, and
			// its sound id is shared with ObjectiveAbandonButton.
			UIKit.AddStyle(GameBarButtons, Style.New()
				.SetFontSize(14f)
				.SetMaxFontSize(14)
				.SetFontColor(0x65C0FFFF)
				.SetBackgroundColor(0x020A0ED4)
				.SetButtonColorBlock(0x020A0ED4, 0XD4, 0XD4)
				.SetIconColorBlock(0x65C0FFFF,0xFFAE00FF,0xFFAE00FF)
				.SetFontColorBlock(0x65C0FFFF,0xFFAE00FF,0xFFAE00FF)
				.SetToggleOnColor(0xCC)
				.SetCounterToggleOnColor(0xFFAE00FF)
				.SetSoundId("bottom_bar_buttons")
				);
			
			// MessageButton is one of only four entries that turn bold on, the others being Bold,
			// MoneyButton and CostBuildInfo. Its -1f size has no max alongside it.
			UIKit.AddStyle(MessageButton, Style.New()
				.SetButtonColorBlock(0xD4, 0xD4, 0xD4)
				.SetIconColorBlock(0xFFFFFFFF, 0xFF9900FF, 0xFF9900FF)
				.SetFontColor(0xFFAE00FF)
				.SetFontSize(-1f)
				.SetFontBold(true)
			);

			// InGameMenu's 0x7F background equals its first button-block value, and its toggle-on
			// color equals the other two button values.
			UIKit.AddStyle(InGameMenu, Style.New()
				.SetFontSize(17f)
				.SetMaxFontSize(17)
				.SetFontColor(0x65C0FFFF)
				.SetBackgroundColor(0x7F)
				.SetButtonColorBlock(0x7F,0XB2,0XB2)
				.SetIconColorBlock(0x65C0FFFF,0xFFAE00FF,0xFFAE00FF)
				.SetFontColorBlock(0x65C0FFFF,0xFFAE00FF,0xFFAE00FF)
				.SetToggleOnColor(0xB2)
				.SetCounterToggleOnColor(0xFFAE00FF)
				.SetSoundId("in_game_menu")
			);

			// ResearchBar and MoneyButton share the same three-value button block. MoneyButton
			// adds bold and its own font block.
			UIKit.AddStyle(ResearchBar, Style.New()
				.SetFontSize(-1f)
				.SetMaxFontSize(19)
				.SetButtonColorBlock(0xFFFFFF00, 0xFFFFFF03, 0xFFFFFF06)
			);

			UIKit.AddStyle(MoneyButton, Style.New()
				.SetFontBold(true)
				.SetFontSize(-1f)
				.SetMaxFontSize(22)
				.SetButtonColorBlock(0xFFFFFF00, 0xFFFFFF03, 0xFFFFFF06)
				.SetFontColorBlock(0xFFFFFFFF, 0xFF9100FF, 0xFF9100FF)
				);

			// TopRightButtons and BuildWindow share the 0x041B26AA, 0xCF, 0xCF button block, and
			// each sets a different sound id.
			UIKit.AddStyle(TopRightButtons, Style.New()
				.SetButtonColorBlock(0x041B26AA, 0xCF, 0xCF)
				.SetSoundId("top_right_buttons")
);

			UIKit.AddStyle(BuildWindow, Style.New()
				.SetFontSize(18f)
				.SetMaxFontSize(18)
				.SetToggleOnColor(0XB2)
				.SetButtonColorBlock(0x041B26AA, 0xCF, 0xCF)
				.SetIconColorBlock(0x65C0FFFF, 0xFFB300FF, 0xFFB300FF)
				.SetFontColorBlock(0x65C0FFFF, 0xFFB300FF, 0xFFB300FF)
				.SetCounterToggleOnColor(0xFFB300FF)
				.SetSoundId("build_menu_buttons")
				);

			// PlaceButtonGridBackground sets only a 0xD2 background.
			UIKit.AddStyle(PlaceButtonGridBackground, Style.New()
				.SetBackgroundColor(0xD2)
				);

			// PlaceButtonGridScrollView and RankUpScrollBar pass the same button block. Only
			// PlaceButtonGridScrollView adds the foreground color.
			UIKit.AddStyle(PlaceButtonGridScrollView, Style.New()
				.SetButtonColorBlock(0xFFFFFF22, 0x65C0FFEB, 0x65C0FFEB)
				.SetForegroundColor(0x0928363B)
				);

			// BuildGridButtons and NewlyAvailableItems share caps, the 0xFFFFFF0D button block and
			// their own sound ids. They differ in size, 15 versus 14, and in font color.
			UIKit.AddStyle(BuildGridButtons, Style.New()
				.SetFontSize(15f)
				.SetMaxFontSize(15)
				.SetFontAllCaps(true)
				.SetFontColor(0xFFFFFFFF)
				.SetButtonColorBlock(0xFFFFFF0D, 0xFFB300FF, 0xFFB300FF)
				.SetSoundId("build_object_buttons")
				);

			// CollapsibleHeading and InfoButton both keep a 0x00 button block. Only
			// CollapsibleHeading sets a font block.
			UIKit.AddStyle(CollapsibleHeading, Style.New()
				.SetButtonColorBlock(0x00, 0x00,0x00)
				.SetIconColorBlock(0xFFFFFFFF, 0xFFB300FF, 0xFFB300FF)
				.SetFontColorBlock(0xFFFFFFFF, 0xFFB300FF, 0xFFB300FF));

			UIKit.AddStyle(InfoButton, Style.New()
				.SetButtonColorBlock(0x00, 0x00, 0x00)
				.SetIconColorBlock(0x65C0FFFF, 0xFFB300FF, 0xFFB300FF));

			// The "build_category_buttons" sound id is also set by WhiteCircleToggle.
			UIKit.AddStyle(CategoryButtons, Style.New()
				.SetFontSize(16f)
				.SetMaxFontSize(16)
				.SetSoundId("build_category_buttons")
				);

			// BuildWindowInfoPanel's 0xFF background is the same short literal that Portrait,
			// ContentsGridButtons and TransitionScreen use.
			UIKit.AddStyle(BuildWindowInfoPanel, Style.New()
				.SetBackgroundColor(0xFF)
				.SetFontSize(18f)
				.SetMaxFontSize(18)
				.SetFontColor(0xFFFFFFFF));

			UIKit.AddStyle(BuildWindowInfoPanelTitle, Style.New()
				.SetFontAllCaps(true)
				.SetFontSize(22f)
				.SetMaxFontSize(22)
				);

			UIKit.AddStyle(BuildWindowInfoPanelTags, Style.New()
				.SetFontColor(0xE5AEEAFF)
				);

			// BuildWindowInfoDesc sets the same "_Standard" material that Global already sets.
			// Material names, like sound ids, are unchecked strings.
			UIKit.AddStyle(BuildWindowInfoDesc, Style.New()
				.SetFontColor(0xA8D9E3FF)
				.SetFontMaterial("_Standard")
				.SetFontSize(15f)
				.SetMaxFontSize(15)
				);

			UIKit.AddStyle(BuildWindowMiniTitle, Style.New()
				.SetFontSize(14f)
				.SetMaxFontSize(14)
				.SetFontColor(0xFFFFFF7D)
				);

			// ItemCountButton uses SetFontSize(-1f) with the highest cap among such entries apart
			// from RatingText and GuestCountText, which go to 100.
			UIKit.AddStyle(ItemCountButton, Style.New()
				.SetFontSize(-1f)
				.SetMaxFontSize(30)
				.SetBackgroundColor(0x65C0FF2D)
				);

			UIKit.AddStyle(ItemOrder, Style.New()
				.SetBackgroundColor(0xFFB300FF)
				.SetFontColor(0x0C2F47FF)
				);

			UIKit.AddStyle(AnimalCount, Style.New()
				.SetFontColor(0xE89600FF)
				.SetFontSize(-1f)
				);

			// 14F with an uppercase suffix is the same float literal as 14f.
			UIKit.AddStyle(Search, Style.New()
				.SetFontColor(0xE89600EE)
				.SetCounterToggleOnColor(0xE8960088)
				.SetFontAllCaps(true)
				.SetBackgroundColor(0xE896000B)
				.SetFontSize(14F));

			// The font color, the first button-block value and the background are the same literal
			// here.
			UIKit.AddStyle(WhiteCircleToggle, Style.New()
				.SetFontColor(0xFFFFFFFF)
				.SetButtonColorBlock(0xFFFFFFFF, 0x65C0FFFF, 0x65C0FFFF)
				.SetFontAllCaps(true)
				.SetBackgroundColor(0xFFFFFFFF)
				.SetFontSize(-1f)
				.SetMaxFontSize(16)
				.SetSoundId("build_category_buttons")
				);

			// ResearchWindowBackground and LedgerTable share a foreground color and a button
			// block. Only their backgrounds differ.
			UIKit.AddStyle(ResearchWindowBackground, Style.New()
				.SetBackgroundColor(0x021118F8)
				.SetForegroundColor(0xFFFFFF11)
				.SetButtonColorBlock(0x65C0FFFF, 0xFF9100EE, 0xFF9100EE)
				);

			// ResearchObjectButton and ResearchRankTab share the 0x43A4E812 button block and caps,
			// with caps of 15 and 14 on a -1f size.
			UIKit.AddStyle(ResearchObjectButton, Style.New()
				.SetFontSize(-1f)
				.SetMaxFontSize(15)
				.SetFontAllCaps(true)
				.SetFontColor(0xFFFFFFFF)
				.SetButtonColorBlock(0x43A4E812, 0xFFB300FF, 0xFFB300FF));
			
			UIKit.AddStyle(ResearchNextButton, Style.New()
				.SetFontColor(0x65C0FFFF)
				.SetFontSize(16f)
				.SetMaxFontSize(16)
				.SetButtonColorBlock(0x65C0FFFF, 0xFFAE00FF, 0xFFAE00FF)
				.SetFontColorBlock(0x65C0FFFF, 0xFFAE00FF, 0xFFAE00FF)
				.SetButtonBorder(2)
				.SetFontAllCaps(true)
				);
			
			UIKit.AddStyle(ResearchRankTab, Style.New()
				.SetFontSize(-1f)
				.SetMaxFontSize(14)
				.SetFontAllCaps(true)
				.SetFontColor(0xFFFFFFFF)
				.SetButtonColorBlock(0x43A4E812,0xFFB300FF,0xFFB300FF)
				.SetFontColorBlock(0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF)
				.SetCounterToggleOnColor(0xFFFFFFFF)
				);
			
			UIKit.AddStyle(AlreadyUnlockedSpacer, Style.New()
				.SetFontSize(15f)
				.SetMaxFontSize(15)
				.SetFontAllCaps(true)
				.SetFontColor(0xFFFFFF51)
				.SetBackgroundColor(0x001624BB)
			);
			
			// RecentThoughts and AvailableAtNextRank agree on every setter except the background.
			// Both set the font color, 22/22, char spacing 20.6, caps and "_Light".
			UIKit.AddStyle(RecentThoughts, Style.New()
				.SetBackgroundColor(0x092836EB)
				.SetFontColor(0x65C0FFA3)
				.SetFontSize(22f)
				.SetMaxFontSize(22)
				.SetCharSpacing(20.6f)
				.SetFontAllCaps(true)
				.SetFontMaterial("_Light")
				);
			
			// RankText's size of 55 is large, but below DayAnnouncerText, Credits and
			// RankTextRankUp.
			UIKit.AddStyle(RankText, Style.New()
				.SetFontSize(55f)
				.SetMaxFontSize(55)
				.SetFontMaterial("_Outline")
				.SetBackgroundColor(0xFFFFFFFF)
				);
			
			UIKit.AddStyle(RankTextSmall, Style.New()
				.SetFontSize(16f)
				.SetMaxFontSize(16)
				);
			
			// RatingText and GuestCountText differ only in that GuestCountText adds the "_Light"
			// material.
			UIKit.AddStyle(RatingText, Style.New()
				.SetFontSize(-1f)
				.SetMaxFontSize(100)
				.SetCharSpacing(2f)
			);
			
			UIKit.AddStyle(GuestCountText, Style.New()
				.SetFontSize(-1f)
				.SetMaxFontSize(100)
				.SetCharSpacing(2f)
				.SetFontMaterial("_Light")
			);
			
			// RankTextRankUp and RatingTextRankUp each fix size and cap together, at 75 and 35.
			UIKit.AddStyle(RankTextRankUp, Style.New()
				.SetFontSize(75f)
				.SetMaxFontSize(75)
				);
			
			UIKit.AddStyle(RatingTextRankUp, Style.New()
				.SetFontSize(35f)
				.SetMaxFontSize(35)
				.SetCharSpacing(2f)
				);
			
			UIKit.AddStyle(AvailableAtNextRank, Style.New()
				.SetBackgroundColor(0xFFFFFF04)
				.SetFontColor(0x65C0FFA3)
				.SetFontSize(22f)
				.SetMaxFontSize(22)
				.SetCharSpacing(20.6f)
				.SetFontAllCaps(true)
				.SetFontMaterial("_Light")
				);
			
			UIKit.AddStyle(RankUpButton, Style.New()
				.SetFontSize(18f)
				.SetMaxFontSize(18)
				.SetSoundId("rank_up")
				.SetFontMaterial("_Standard")
				);
			
			UIKit.AddStyle(NewlyAvailableItems, Style.New()
				.SetFontSize(14f)
				.SetMaxFontSize(14)
				.SetFontAllCaps(true)
				.SetFontColor(0xA2E5E3FF)
				.SetButtonColorBlock(0xFFFFFF0D, 0xFFB300FF, 0xFFB300FF)
				.SetSoundId("newly_available_items")
			);
			
			UIKit.AddStyle(RankUpScrollBar, Style.New()
				.SetButtonColorBlock(0xFFFFFF22, 0x65C0FFEB, 0x65C0FFEB)
			);
			
			// ThoughtAnalysisToggles' background repeats its first button-block value, and its
			// font block repeats one value three times.
			UIKit.AddStyle(ThoughtAnalysisToggles, Style.New()
				.SetFontSize(14f)
				.SetMaxFontSize(14)
				.SetFontColor(0xA2E5E3FF)
				.SetCounterToggleOnColor(0xE77100FF)
				.SetToggleOnColor(0xD74F00FF)
				.SetFontColorBlock(0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF)
				.SetButtonColorBlock(0x00B5FF21, 0xD74F0033, 0xD74F0055)
				.SetBackgroundColor(0x00B5FF21)
				);
			
			UIKit.AddStyle(CashflowText, Style.New()
				.SetFontSize(15f)
				.SetMaxFontSize(15)
				);
			
			UIKit.AddStyle(StickerItem, Style.New()
				.SetFontSize(-1f)
				.SetMaxFontSize(16)
				.SetFontMaterial("_Outline")
				);
			
			// CostBuildInfo combines bold with a fixed 22 and the same background literal as
			// MiniTitle.
			UIKit.AddStyle(CostBuildInfo, Style.New()
				.SetFontBold(true)
				.SetFontSize(22f)
				.SetMaxFontSize(22)
				.SetBackgroundColor(0xFFFFFF31)
				);

			// DayAnnouncerText and Credits match in size 60, cap 60, char spacing 9.96 and
			// background. They differ only in material, "_Outline Drop Shadow" versus "_Credits",
			// and a material name may contain spaces because it is passed verbatim.
			UIKit.AddStyle(DayAnnouncerText, Style.New()
				.SetFontSize(60)
				.SetMaxFontSize(60)
				.SetCharSpacing(9.96f)
				.SetFontMaterial("_Outline Drop Shadow")
				.SetBackgroundColor(0xFFFFFFFF)
			);

			// MessageAreaBackground and DaySummaryTableBackground are identical in all three
			// setters. MessageListBackground shares their button block and foreground color but
			// has its own background.
			UIKit.AddStyle(MessageAreaBackground, Style.New()
				.SetBackgroundColor(0x092836EB)
				.SetButtonColorBlock(0x65C0FFEB, 0xFFAE00EB, 0xFFAE00EB)
				.SetForegroundColor(0x0928363B)
				);
			
			UIKit.AddStyle(MessageText, Style.New()
				.SetFontMaterial("_Standard")
				.SetFontSize(19f)
				.SetMaxFontSize(19)
			);
			
			// 13.5f and FloatText's .5f are the only sizes in the method that are not whole
			// numbers. The cap here is rounded up to 14.
			UIKit.AddStyle(MessageCloseButton, Style.New()
				.SetFontSize(13.5f)
				.SetMaxFontSize(14)
				);
			
			UIKit.AddStyle(MessageReply, Style.New()
				.SetFontSize(19f)
				.SetMaxFontSize(19)
				.SetButtonColorBlock(0x00, 0x00, 0x00)
				.SetFontColorBlock(0x65C0FFFF, 0xFFAE00FF, 0xFFAE00FF)
				.SetFontColor(0x65C0FFFF)
				);
			
			// MessageChosenReply sets only a font color, so its text color differs from
			// MessageReply's 0x65C0FFFF.
			UIKit.AddStyle(MessageChosenReply, Style.New()
				.SetFontColor(0x87B1CEFF)
			);

			UIKit.AddStyle(MessageListBackground, Style.New()
				.SetBackgroundColor(0x061820FB)
				.SetButtonColorBlock(0x65C0FFEB, 0xFFAE00EB, 0xFFAE00EB)
				.SetForegroundColor(0x0928363B));

			UIKit.AddStyle(MessageListToggleButtonsBackground, Style.New()
				.SetBackgroundColor(0x051B25F2)
				);

			// MessageListToggleButtons sets 0x00 for its background, all three button slots and
			// its toggle-on color. Only its icon block and counter-toggle-on color carry other
			// values.
			UIKit.AddStyle(MessageListToggleButtons, Style.New()
				.SetBackgroundColor(0x00)
				.SetButtonColorBlock(0x00, 0x00, 0x00)
				.SetIconColorBlock(0x65C0FFFF, 0xFFAE00FF, 0xFFAE00FF)
				.SetToggleOnColor(0x00)
				.SetCounterToggleOnColor(0xFFAE00FF));
			
			// MessageListRow's three button values share one six-digit prefix and differ only in
			// their last two digits.
			UIKit.AddStyle(MessageListRow, Style.New()
				.SetButtonColorBlock(0x00B5FF45, 0x00B5FF67, 0x00B5FF7F));
			
			UIKit.AddStyle(MessageDeleteButton, Style.New()
				.SetButtonColorBlock(0x00, 0x00, 0x00)
				.SetIconColorBlock(0xFFFFFFFF, 0xFFAE00FF, 0xFFAE00FF)
				);
			
			

			// Window's background literal differs from StaffContentBackground's only in its last
			// two digits.
			UIKit.AddStyle(Window, Style.New()
				.SetFontSize(16f)
				.SetMaxFontSize(16)
				.SetBackgroundColor(0x092836E5)
				.SetFontColor(0xFFFFFFFF)
				);

			// TitleBar repeats one literal in all three button slots and as its background.
			// MessageListToggleButtonsBackground, HireTabBottomBar and DaySummaryBottomBar use the
			// same literal as their background.
			UIKit.AddStyle(TitleBar, Style.New()
				.SetButtonColorBlock(0x051B25F2, 0x051B25F2, 0x051B25F2)
				.SetBackgroundColor(0x051B25F2)
				.SetFontSize(18f)
				.SetMaxFontSize(18)
				.SetFontAllCaps(true)
				.SetFontColor(Color.white));

			// DismissButton's icon block is the only one in the method that uses these two
			// literals.
			UIKit.AddStyle(DismissButton, Style.New()
				.SetButtonColorBlock(0x00, 0x00, 0x00)
				.SetIconColorBlock(0xA9BACCFF, 0x5F95CCFF, 0x5F95CCFF)
				.SetSoundId("dismiss_button"));

			// WindowTopLine is the only entry that converts its value first through
			// Style.ColorFromHex, with an L-suffixed long literal, before passing the result to
			// SetBackgroundColor.
			UIKit.AddStyle(WindowTopLine, Style.New()
				.SetBackgroundColor(Style.ColorFromHex(0x65C0FFA3L)));

			// WindowTabs swaps the pairing seen elsewhere: its button block's last two slots and
			// its font block's first slot are the same white-valued literal.
			UIKit.AddStyle(WindowTabs, Style.New()
				.SetFontSize(-1f)
				.SetMaxFontSize(16)
				.SetButtonColorBlock(0x093D55FF, 0xFFFFFFFF, 0xFFFFFFFF)
				.SetFontColorBlock(0xFFFFFFFF, 0x061D29FF, 0x061D29FF)
				.SetSoundId("window_tab"));
			
			UIKit.AddStyle(WindowDropdown, Style.New()
				.SetFontColor(0x65C0FFFF)
				.SetForegroundColor(0x0928363B)
				.SetButtonColorBlock(0x051B25F0, 0x000000FF, 0xFFAE00FF)
				.SetIconColorBlock(0x65C0FFFF, 0xFFB300FF, 0xFFB300FF)
				.SetFontColorBlock(0x65C0FFFF, 0xFFB300FF, 0x072535FF)
				.SetBackgroundColor(0x2A)
				.SetToggleOnColor(0xFFAE00FF)
				.SetCounterToggleOnColor(0x072535FF)
				.SetFontAllCaps(true)
				.SetFontSize(-1)
				.SetMaxFontSize(15)
			);

			UIKit.AddStyle(WindowDropdownScrollbar, Style.New()
				.SetForegroundColor(0x0928363B)
				.SetButtonColorBlock(0x65C0FFFF, 0xFFAE00FF, 0xFFAE00FF)
				);

			// WindowDropdownButtonBackground's background equals its first button-block value, and
			// its icon block matches the dropdown entries.
			UIKit.AddStyle(WindowDropdownButtonBackground, Style.New()
				.SetBackgroundColor(0x051B25D3)
				.SetButtonColorBlock(0x051B25D3, 0x030B0FD3, 0xFFAE00FF)
				.SetIconColorBlock(0x65C0FFFF, 0xFFB300FF, 0xFFB300FF)
				);
			
			UIKit.AddStyle(WindowSliderTitle, Style.New()
				.SetFontAllCaps(true)
				.SetFontSize(16f));

			UIKit.AddStyle(WindowSlider, Style.New()
				.SetFontAllCaps(true)
				.SetFontSize(13)
				.SetBackgroundColor(0x576A73FF)
				.SetForegroundColor(0x0D2E44FF)
				.SetToggleOnColor(0x65C0FFFF)
				.SetIconColorBlock(0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF));

			// TitleBarCheckBox's button block starts with a short literal, 0x6B, while its other
			// two values are full eight-digit literals.
			UIKit.AddStyle(TitleBarCheckBox, Style.New()
				.SetFontSize(14f)
				.SetFontColor(0x9EDBFFAC)
				.SetButtonColorBlock(0x6B, 0xFFFFFFAA, 0xFFFFFFAA));

			// StaffTitle, StaffSubTitle, StaffSalary and StaffSalaryInWindow each pair an equal
			// size and cap: 22, 17, 17 and 15.
			UIKit.AddStyle(StaffTitle, Style.New()
				.SetFontSize(22f)
				.SetMaxFontSize(22)
				.SetFontColor(0x65C0FFFF));
			
			UIKit.AddStyle(StaffSubTitle, Style.New()
				.SetFontSize(17f)
				.SetMaxFontSize(17)
				);

			UIKit.AddStyle(StaffSalary, Style.New()
				.SetFontSize(17)
				.SetMaxFontSize(17)
				.SetFontColor(0x8F9CA2FF)
				);
			
			UIKit.AddStyle(StaffSalaryInWindow, Style.New()
				.SetFontSize(15)
				.SetMaxFontSize(15)
				.SetFontColor(0xCFCFCFFF)
				);
			
			UIKit.AddStyle(StaffDesc, Style.New()
				.SetFontSize(-1f)
				.SetMaxFontSize(16)
				.SetFontColor(0xFFFFFFFF));

			// StaffContentBackground shares its background literal with MessageAreaBackground and
			// DaySummaryTableBackground.
			UIKit.AddStyle(StaffContentBackground, Style.New()
				.SetBackgroundColor(0x092836EB));

			UIKit.AddStyle(StaffRowBackground, Style.New()
				.SetBackgroundColor(0x54)
				);

			UIKit.AddStyle(CurrentTaskText, Style.New()
				.SetFontSize(-1f)
				.SetMaxFontSize(15)
				);

			// HireTabBottomBar's icon block matches BackgroundBarBottom's last two values but
			// starts from 0x65C0FFFF.
			UIKit.AddStyle(HireTabBottomBar, Style.New()
				.SetBackgroundColor(0x051B25F2)
				.SetButtonColorBlock(0x00, 0x00, 0x00)
				.SetIconColorBlock(0x65C0FFFF, 0xFFAE00FF, 0xFFAE00FF)
			);

			// HireButton is one of the five border-2 entries and additionally sets the
			// "hire_button" sound id.
			UIKit.AddStyle(HireButton, Style.New()
				.SetFontColor(0x65C0FFFF)
				.SetFontSize(16f)
				.SetMaxFontSize(16)
				.SetButtonColorBlock(0x65C0FFFF, 0xFFAE00FF, 0xFFAE00FF)
				.SetFontColorBlock(0x65C0FFFF, 0xFFAE00FF, 0xFFAE00FF)
				.SetButtonBorder(2)
				.SetSoundId("hire_button")
				);
			
			// The font block repeats one literal three times, so FireButton's text color stays the
			// same across all three slots while its button block varies.
			UIKit.AddStyle(FireButton, Style.New()
				.SetFontColor(0xFFFFFFFF)
				.SetFontSize(14f)
				.SetMaxFontSize(14)
				.SetButtonColorBlock(0xCE4404FF, 0xFFAE00FF, 0xFFAE00FF)
				.SetFontColorBlock(0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF)
				.SetSoundId("fire_button")
);

			// CancelButton's sound id, "dropdown_item", does not follow its key's name, so
			// searching for the key's name will not find it.
			UIKit.AddStyle(CancelButton, Style.New()
				.SetButtonColorBlock(0x8181814C, 0xFFAE00FF, 0xFFAE00FF)
				.SetSoundId("dropdown_item"));

			UIKit.AddStyle(LevelUpText, Style.New()
				.SetFontSize(30)
				.SetFontMaterial("_Light")
				.SetFontColor(0xFFFC9CFF));

			// SetFontColorBlock here takes three UnityEngine.Color values rather than hex
			// literals, like FloatText does later.
			UIKit.AddStyle(ZoneButton, Style.New()
				.SetFontAllCaps(true)
				.SetFontColor(0x65C0FFFF)
				.SetCounterToggleOnColor(0xFFAE00FF)
				.SetFontColorBlock(Color.white, Color.white, Color.white)
				.SetButtonColorBlock(0x77, 0xB2, 0xB2)
				.SetBackgroundColor(0x77)
				.SetFontSize(-1f)
				.SetMaxFontSize(15)
				);

			// ExitFromZoneTool's 0x33 background equals its first button-block value, the same
			// pairing that TaskFilterToggle, AccessoryToggle and ManageStaffSortButtons use.
			UIKit.AddStyle(ExitFromZoneTool, Style.New()
				.SetFontAllCaps(true)
				.SetFontColor(0x65C0FFFF)
				.SetFontColorBlock(0x65C0FFFF, 0xFFAE00FF, 0xFFAE00FF)
				.SetIconColorBlock(0x65C0FFFF, 0xFFAE00FF, 0xFFAE00FF)
				.SetButtonColorBlock(0x33, 0xB2, 0xB2)
				.SetBackgroundColor(0x33)
				.SetFontSize(16)
			);

			UIKit.AddStyle(StaffTooltip, Style.New()
				.SetFontSize(-1f)
				.SetMaxFontSize(17)
				.SetFontAllCaps(true)
			);

			UIKit.AddStyle(StaffTooltipUnderText, Style.New()
				.SetFontColor(0xFFFFFFB2)
			);

			// TaskFilterToggle and AccessoryToggle have the same structure: a 0x33 first button
			// value and background, plus toggle-on and last two button values that share a
			// six-digit prefix.
			UIKit.AddStyle(TaskFilterToggle, Style.New()
				.SetButtonColorBlock(0x33, 0x68302666, 0x68302688)
				.SetBackgroundColor(0x33)
				.SetToggleOnColor(0x683026BB)
				);

			UIKit.AddStyle(AccessoryToggle, Style.New()
				.SetButtonColorBlock(0x33, 0x68915A66, 0x68915A88)
				.SetBackgroundColor(0x33)
				.SetToggleOnColor(0x68915ABB)
				);

			// AccessoryPanel, ManageStaffSortButtons and ObjectButton all set max 14, min 11 and
			// SetFontSize(-1f). They are the only entries besides Global that set a min.
			UIKit.AddStyle(AccessoryPanel, Style.New()
				.SetMaxFontSize(14)
				.SetMinFontSize(11)
				.SetFontSize(-1f)
				);
			UIKit.AddStyle(ManageStaffSortScrollbarSpacer, Style.New()
				.SetBackgroundColor(0x33));

			UIKit.AddStyle(ManageStaffSortButtons, Style.New()
				.SetMaxFontSize(14)
				.SetMinFontSize(11)
				.SetFontSize(-1f)
				.SetFontColor(0x628DA0FF)
				.SetFontColorBlock(0x628DA0FF, 0xFFAE00FF, 0xFFAE00FF)
				.SetButtonColorBlock(0x33, 0xB2, 0xB2)
				.SetBackgroundColor(0x33)
				);

			// StaffLevelUpPlusButton sets a sound id, while StaffLevelUpPlusButtonDisabled sets
			// only an icon block.
			UIKit.AddStyle(StaffLevelUpPlusButton, Style.New()
				.SetButtonColorBlock(0x00, 0x00, 0x00)
				.SetIconColorBlock(0xFFAE00FF, 0x65C0FFFF, 0x65C0FFFF)
				.SetSoundId("staff_level_up")
				);

			UIKit.AddStyle(StaffLevelUpPlusButtonDisabled, Style.New()
				.SetIconColorBlock(0xFFFFFF33, 0xDDDDDD55, 0xDDDDDD55)
				);	


			UIKit.AddStyle(AnimalRow, Style.New()
				.SetFontSize(-1f)
				.SetMaxFontSize(15)
				.SetFontAllCaps(true)
			);

			UIKit.AddStyle(AnimalRowBackground, Style.New()
				.SetBackgroundColor(0xFFFFFF09)
			);

			UIKit.AddStyle(DaySummaryTableBackground, Style.New()
				.SetBackgroundColor(0x092836EB)
				.SetButtonColorBlock(0x65C0FFEB, 0xFFAE00EB, 0xFFAE00EB)
				.SetForegroundColor(0x0928363B)
				);

			// DaySummaryTableHighlight's background equals its first button value and matches
			// ObjectiveRow's background.
			UIKit.AddStyle(DaySummaryTableHighlight, Style.New()
				.SetButtonColorBlock(0xFFFFFF19, 0x9BE7FF55, 0x9BE7FF55)
				.SetBackgroundColor(0xFFFFFF19)
				);

			UIKit.AddStyle(DaySummaryBottomBar, Style.New()
				.SetBackgroundColor(0x051B25F2)
				.SetFontColor(0x65C0FFFF)
				.SetFontSize(16)
				.SetMaxFontSize(16)
				.SetButtonColorBlock(0x65C0FFFF, 0xFFAE00FF, 0xFFAE00FF)
				.SetFontColorBlock(0x65C0FFFF, 0xFFAE00FF, 0xFFAE00FF)
				.SetButtonBorder(2)
 );

			// MoneySummaryTitle and RatingSummaryTitle both fix 26. Only RatingSummaryTitle adds
			// char and word spacing.
			UIKit.AddStyle(MoneySummaryPage, Style.New()
				.SetFontSize(22f)
				.SetMaxFontSize(22)
			);

			UIKit.AddStyle(MoneySummaryCosts, Style.New()
				.SetFontColor(0xFF1B1BFF)
			);
			
			UIKit.AddStyle(MoneySummaryTitle, Style.New()
				.SetFontSize(26f)
				.SetMaxFontSize(26)
			);

			UIKit.AddStyle(RatingSummaryPage, Style.New()
				.SetFontSize(20f)
				.SetMaxFontSize(20)
			);

			UIKit.AddStyle(RatingSummaryOnBar, Style.New()
				.SetFontSize(17f)
				.SetMaxFontSize(17)
				.SetToggleOnColor(0x65C0FFFF)
			);

			// RatingSummaryNextLevelCircle's font color is the 0x65C0FFFF literal that many button
			// entries use.
			UIKit.AddStyle(RatingSummaryNextLevelCircle, Style.New()
				.SetFontSize(18f)
				.SetMaxFontSize(18)
				.SetFontColor(0x65C0FFFF)
				.SetBackgroundColor(0x0B1B23FF)
			);

			UIKit.AddStyle(RatingSummaryTitle, Style.New()
				.SetFontSize(26f)
				.SetMaxFontSize(26)
				.SetCharSpacing(33f)
				.SetWordSpacing(12f)
			);

			UIKit.AddStyle(RatingBox, Style.New()
				.SetBackgroundColor(0xFFFFFF15)
			);
			
			// RatingBoxTitle sets the smallest explicit spacing pair in the method, 15 and 8.
			UIKit.AddStyle(RatingBoxTitle, Style.New()
				.SetFontSize(13f)
				.SetMaxFontSize(13)
				.SetCharSpacing(15f)
				.SetWordSpacing(8f)
				.SetFontAllCaps(true)
			);
			
			UIKit.AddStyle(RatingBoxAverage, Style.New()
				.SetFontSize(20f)
				.SetMaxFontSize(20)
				.SetFontMaterial("_Light")
				.SetFontColor(0x65C0FFFF)
			);
			
			UIKit.AddStyle(RatingBoxLabel, Style.New()
				.SetFontSize(12)
				.SetMaxFontSize(12)
				.SetFontColor(0x8EB9D0FF)
			);

			UIKit.AddStyle(RatingBoxRating, Style.New()
				.SetFontSize(24f)
				.SetMaxFontSize(24)
				.SetFontMaterial("_Light")
			);

			// RatingTotal's fixed size of 44 sits between RankText's 55 and RatingBoxRating's 24.
			UIKit.AddStyle(RatingTotal, Style.New()
				.SetFontSize(44)
				.SetMaxFontSize(44)
				.SetFontMaterial("_Standard")
				);
			
			UIKit.AddStyle(RatingTotalLabel, Style.New()
				.SetFontSize(16)
				.SetMaxFontSize(16)
				.SetFontColor(0x65C0FFFF)
				);
			
			UIKit.AddStyle(RatingUnlockedAt, Style.New()
				.SetFontSize(17f)
				.SetMaxFontSize(17)
				.SetBackgroundColor(0x47)
				.SetFontColor(0xF0EEABFF)
			);
			
			// Portrait and ContentsGridButtons share the 0xFF, 0x7D, 0x5A button block and the
			// 0xFF background.
			UIKit.AddStyle(Portrait, Style.New().SetBackgroundColor(0xFF)
				.SetButtonColorBlock(0xFF, 0x7D, 0x5A)
				
				);
			
			// PortraitBar is registered with a Style.New() that has no setters, so its key exists
			// with whatever a fresh Style starts with. LedgerWindowStyle is registered the same
			// way.
			UIKit.AddStyle(PortraitBar, Style.New());
			
			UIKit.AddStyle(ObjectWindowName, Style.New()
				.SetFontSize(15f)
				);
			
			UIKit.AddStyle(ObjectWindowType, Style.New()
				.SetFontSize(14)
				.SetFontColor(0xFFFFFF89)
				);
			
			// TraitBar is the only entry that uses the six-argument SetFontColorBlock. It passes
			// three Color values, a Utility.ColorFromHex result and the floats .0f and 1f.
			UIKit.AddStyle(TraitBar, Style.New()
				.SetFontSize(-1)
				.SetMaxFontSize(17)
				.SetFontColor(0xFFFFFFFF)
				.SetFontColorBlock(Color.white, Color.white, Color.white, Utility.ColorFromHex(0xFFFFFF33), .0f, 1f)
				.SetBackgroundColor(0xFFFFFF30));
			
			UIKit.AddStyle(TalentBar, Style.New().SetToggleOnColor(0x00FFB5FF));

			// SkillBar's last two button values are the same ones GameUI uses.
			UIKit.AddStyle(SkillBar, Style.New().SetToggleOnColor(0xFF9100FF)
				.SetButtonColorBlock(0X00, 0xFF9100EE, 0xFFB047EE)
				);

			// ContentsGridButtons fixes its size at 10 under a cap of 14, where most fixed-size
			// entries make the two equal.
			UIKit.AddStyle(ContentsGridButtons, Style.New()
				.SetFontSize(10)
				.SetMaxFontSize(14)
				.SetFontColor(0x628DA0FF)
				.SetFontAllCaps(true)
				.SetButtonColorBlock(0xFF, 0x7D, 0x5A)
				.SetBackgroundColor(0xFF));
			
			UIKit.AddStyle(ObjectGridBackground, Style.New().SetBackgroundColor(0x4F)
				);

			// MoodBar and GrowthBar both set a background and a toggle-on color, and GrowthBar
			// reuses its toggle-on literal as its font color.
			UIKit.AddStyle(MoodBar, Style.New()
				.SetBackgroundColor(0x575757FF)
				.SetToggleOnColor(0x73C83AFF));
			
			UIKit.AddStyle(WaterQualityText, Style.New()
				.SetFontSize(24)
				.SetMaxFontSize(24)
				);
			
			UIKit.AddStyle(GrowthBar, Style.New()
				.SetBackgroundColor(0x415E36FF)
				.SetToggleOnColor(0xC1D833FF)
				.SetFontColor(0xC1D833FF)
				);

			UIKit.AddStyle(NextTalk, Style.New()
				.SetFontSize(17f)
				.SetMaxFontSize(17)
				.SetFontColor(0x94E79BFF)
				);

			UIKit.AddStyle(ObjectButton, Style.New()
				.SetMaxFontSize(14)
				.SetMinFontSize(11)
				.SetFontSize(-1f)
				);

			UIKit.AddStyle(FoodChart, Style.New()
				.SetFontColor(0xFFFFFFFF)
				.SetFontSize(-1)
				.SetMaxFontSize(18)
				);

			// FoodChartBox's white background is the same literal used by TaskBubble,
			// TaskProgressBar, InfoBubble and others.
			UIKit.AddStyle(FoodChartBox, Style.New()
				.SetBackgroundColor(0xFFFFFFFF)
				.SetFontColor(0xBEFF00FF)
				.SetFontSize(13)
				.SetMaxFontSize(13)
				);
			
			

			UIKit.AddStyle(CheckBox, Style.New()
				.SetButtonColorBlock(0x051B256B, 0x051B25AA, 0x051B25AA));

			UIKit.AddStyle(ObjectiveRow, Style.New()
				.SetBackgroundColor(0xFFFFFF19)
				.SetToggleOnColor(0x65C0FFFF)
				.SetMaxFontSize(17)
				.SetFontSize(-1f)
				);

			// ObjectiveRowInfoButton, SkipButton and NotificationStyle share the 0x051B2500 button
			// block. ObjectiveRowInfoButton and SkipButton also share the font color and differ in
			// size.
			UIKit.AddStyle(ObjectiveRowInfoButton, Style.New()
				.SetFontSize(18f)
				.SetFontColor(0x65C0FFFF)
				.SetButtonColorBlock(0x051B2500,0xFFAE00FF,0xFFAE00FF)
				);

			UIKit.AddStyle(SkipButton, Style.New()
				.SetFontSize(12f)
				.SetFontColor(0x65C0FFFF)
				.SetButtonColorBlock(0x051B2500, 0xFFAE00FF, 0xFFAE00FF)
				);

			// ObjectiveToggle's icon block repeats one literal three times, while its toggle-on
			// color and background are separate values.
			UIKit.AddStyle(ObjectiveToggle, Style.New()
				.SetButtonColorBlock(0x01030464, 0x022636F2, 0x0A2B3AF2)
				.SetIconColorBlock(0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF)
				.SetToggleOnColor(0x020B11AD)
				.SetBackgroundColor(0x01030495)
				);

			UIKit.AddStyle(ObjectivesTitleBar, Style.New()
				.SetButtonColorBlock(0x092836E5, 0x092836E5, 0x092836E5)
				);

			UIKit.AddStyle(ObjectiveAbandonButton, Style.New()
				.SetBackgroundColor(0x020A0ED4)
				.SetIconColorBlock(0x5A7487FF, 0xFFAE00FF, 0xFFAE00FF)
				.SetSoundId("bottom_bar_buttons")
				);

			// TooltipStyle builds the whole chain on two lines and sets size 18 with no cap.
			UIKit.AddStyle(TooltipStyle, Style.New().SetBackgroundColor(0x051C26FF).SetFontSize(18f)
				.SetFontMaterial("_Standard"));

			UIKit.AddStyle(TankWorldUI, Style.New()
				.SetBackgroundColor(0x002E42ED)
				.SetFontSize(18f)
				.SetMaxFontSize(18));

			UIKit.AddStyle(StaffWorldUI, Style.New()
				.SetBackgroundColor(0x0090CEF2));

			UIKit.AddStyle(ItemCountBar, Style.New()
				.SetToggleOnColor(0xFFFFFFFF)
				.SetBackgroundColor(0x092835FF));

			// TaskBubble and TaskProgressBar register identical content under two keys, so they
			// can diverge later without affecting each other.
			UIKit.AddStyle(TaskBubble, Style.New()
				.SetBackgroundColor(0xFFFFFFFF));

			UIKit.AddStyle(TaskProgressBar, Style.New()
				.SetBackgroundColor(0xFFFFFFFF));

			UIKit.AddStyle(InfoBubble, Style.New()
				.SetBackgroundColor(0xFFFFFFFF)
				.SetFontSize(30)
				.SetMaxFontSize(30)
				.SetFontMaterial("_Outline"));
			
			

			UIKit.AddStyle(NotificationStyle, Style.New().SetBackgroundColor(0x051C26F0)
				.SetButtonColorBlock(0x051B2500, 0xFFAE00FF, 0xFFAE00FF)
				.SetFontSize(18f)
				);

			// ContextMenu repeats one literal in all three button slots, so only its font block
			// changes between slots.
			UIKit.AddStyle(ContextMenu, Style.New()
				.SetButtonColorBlock(0x0C1C25FF, 0x0C1C25FF, 0x0C1C25FF)
				.SetFontColorBlock(0x65C0FFFF, 0xFFAE00FF, 0xFFAE00FF)
				.SetFontColor(0x65C0FFFF)
				.SetFontAllCaps(true)
				.SetMaxFontSize(16)
				.SetFontSize(-1)
				.SetFontMaterial("_Standard"));

			UIKit.AddStyle(ConfirmationDialog, Style.New()
				.SetBackgroundColor(0x00000044)
				.SetFontColor(0xFFFFFFFF)
				.SetFontSize(18f)
				.SetMaxFontSize(18)
			);

			// ConfirmationDialogButtons is the only border-2 entry that uses SetFontSize(-1) with
			// a cap instead of a fixed size.
			UIKit.AddStyle(ConfirmationDialogButtons, Style.New()
				.SetFontColor(0x65C0FFFF)
				.SetFontSize(-1)
				.SetMaxFontSize(16)
				.SetButtonColorBlock(0x65C0FFFF, 0xFFAE00FF, 0xFFAE00FF)
				.SetFontColorBlock(0x65C0FFFF, 0xFFAE00FF, 0xFFAE00FF)
				.SetButtonBorder(2)
			);

			UIKit.AddStyle(ConfirmationDialogMainBackground, Style.New()
				.SetBackgroundColor(0x092836F8)
			);

			UIKit.AddStyle(CustomResolutionDialog, Style.New()
				.SetFontSize(18f)
				);

			UIKit.AddStyle(ChangeHoverStatColumns, Style.New()
				.SetFontSize(18f)
				.SetMaxFontSize(18)
			);

			UIKit.AddStyle(VendingMachinePriceText, Style.New()
				.SetFontSize(16)
				.SetMaxFontSize(16)
				);
			
			// VendingMachinePriceToggle keeps a 0x00 button block and a -1f size capped at 18.
			UIKit.AddStyle(VendingMachinePriceToggle, Style.New()
				.SetFontSize(-1f)
				.SetMaxFontSize(18)
				.SetButtonColorBlock(0x00, 0x00, 0x00)
				.SetIconColorBlock(0x65C0FFFF, 0xFFAE00FF, 0xFFAE00FF)
				);

			UIKit.AddStyle(LikesDislikes, Style.New()
				.SetFontSize(15f)
				.SetMaxFontSize(15)
				);

			// Likes and Dislikes each set only a font color and differ only in that literal.
			UIKit.AddStyle(Likes, Style.New()
				.SetFontColor(0xB9D877FE));
			UIKit.AddStyle(Dislikes, Style.New()
				.SetFontColor(0xEA6060FE)
				);

			// PodiumTalkButton's button and icon blocks are the same as WindowDropdown's.
			UIKit.AddStyle(PodiumTalkButton, Style.New()
				.SetButtonColorBlock(0x051B25F0, 0x000000FF, 0xFFAE00FF)
				.SetIconColorBlock(0x65C0FFFF, 0xFFB300FF, 0xFFB300FF));

			// BestFit consists only of SetFontSize(-1f), the value that many other entries pair
			// with a SetMaxFontSize cap.
			UIKit.AddStyle(BestFit, Style.New()
				.SetFontSize(-1f)
				);

			// NoWrap sets wrap off, the reverse of Global's SetFontWrap(true). FloatText also sets
			// wrap off.
			UIKit.AddStyle(NoWrap, Style.New().SetFontWrap(false));

			UIKit.AddStyle(EmphasisValue, Style.New().SetFontSize(20)
				.SetMaxFontSize(20));
			
			UIKit.AddStyle(WindowLargeText, Style.New().SetFontSize(20f)
				.SetMaxFontSize(20)
			);

			// SmallCapLabel is the only entry that turns small caps on, while Global turns them
			// off.
			UIKit.AddStyle(SmallCapLabel, Style.New().SetFontSize(14)
				.SetMaxFontSize(14)
				.SetFontBold(true)
				.SetFontSmallCaps(true)
			);

			UIKit.AddStyle(LedgerWindowStyle, Style.New());

			// LedgerToggles' counter-toggle-on color matches the last two slots of its font block.
			UIKit.AddStyle(LedgerToggles, Style.New()
				.SetButtonColorBlock(0x020C13FF, 0x020C13FF, 0x020C13FF)
				.SetFontColorBlock(0x65C0FFFF, 0xFF9100EE, 0xFF9100EE)
				.SetToggleOnColor(0x130505FF)
				.SetCounterToggleOnColor(0xFF9100EE)
			);

			UIKit.AddStyle(LedgerTable, Style.New()
				.SetBackgroundColor(0x0D0D0DBD)
				.SetForegroundColor(0xFFFFFF11)
				.SetButtonColorBlock(0x65C0FFFF, 0xFF9100EE, 0xFF9100EE)
				);

			// LedgerRow's 0x7F background is the same literal as InGameMenu's background.
			UIKit.AddStyle(LedgerRow, Style.New()
				.SetBackgroundColor(0x7F)
				.SetFontSize(15f)
				.SetMaxFontSize(15)
				);
			
			UIKit.AddStyle(LedgerDivider, Style.New()
				.SetBackgroundColor(0x65C0FF33)
				);

			UIKit.AddStyle(EditorTree, Style.New()
				.SetFontSize(18)
				.SetMaxFontSize(18)
				.SetButtonColorBlock(0x00, 0x00, 0x00)
				.SetFontColorBlock(0xFFFFFFFF, 0x65C0FFFF, 0x65C0FFFF)
				.SetIconColorBlock(0xFFFFFFFF, 0x65C0FFFF, 0x65C0FFFF)
			);

			UIKit.AddStyle(TransitionScreen, Style.New()
				.SetBackgroundColor(0xFF));

			// LoadingScreen and LoadingScreenSubText each fit their whole chain on one line,
			// fixing 40 and 22 as both size and cap.
			UIKit.AddStyle(LoadingScreen, Style.New().SetFontSize(40).SetMaxFontSize(40).SetFontColor(Color.white));
			UIKit.AddStyle(LoadingScreenSubText, Style.New().SetFontSize(22).SetMaxFontSize(22).SetFontColor(0xEEEEEEFF));

			// FloatText combines the .5f size with a font block built from three Color constants
			// and wrap turned off.
			UIKit.AddStyle(FloatText, Style.New()
				.SetFontSize(.5f)
				.SetFontColor(Color.white)
				.SetFontColorBlock(Color.white, Color.green, Color.red)
				.SetFontWrap(false)
			);

			UIKit.AddStyle(DiagnosticUI, Style.New()
				.SetFontSize(19)
				.SetMaxFontSize(19));

			UIKit.AddStyle(ThoughtBubble, Style.New().SetFontSize(-1)
				.SetFontColor(0x0D0D0DFF)
			);

			UIKit.AddStyle(TopWindowBar, Style.New()
				.SetBackgroundColor(0x1A1A1AE6)
				);

			// EmergencyWarningButton sets only a button block.
			UIKit.AddStyle(EmergencyWarningButton, Style.New()
				.SetButtonColorBlock(0xEEEEEEEE, 0xFFFFFFFF, 0xFFFFFFFF)
			);

			// Credits is the last registration, and no entry depends on the order of these calls.
			UIKit.AddStyle(Credits, Style.New().SetFontSize(60).SetMaxFontSize(60)
				.SetCharSpacing(9.96f)
				.SetFontMaterial("_Credits")
				.SetBackgroundColor(0xFFFFFFFF));
		}

		/// <summary>
		/// Each field's value is the key handed to AddStyle. Changing a field after Init has run
		/// does not rename a style that is already registered.
		/// </summary>
		public static string Global = "Global";
		public static string Bold = "Bold";
		public static string NoBackground = "NoBackground";
		public static string AllCaps = "AllCaps";
		public static string WhiteIcon = "WhiteIcon";
		public static string MainMenu = "MainMenu";
		public static string MainMenuButtons = "MainMenuButtons";
		public static string BackgroundBarTop = "BackgroundBarTop";
		public static string BackgroundBarBottom = "BackgroundBarBottom";
		public static string MainMenuTabs = "MainMenuTabs";
		public static string OptionsMenuLabels = "OptionsMenuLabels";
		public static string OptionsDropdown = "OptionsDropdown";
		public static string OptionsSlider = "OptionsSlider";
		public static string SaveItem = "SaveItem";
		public static string SaveTitleText = "SaveTitleText";
		public static string ModItem = "ModItem";
		public static string ToggleAllModsButton = "ToggleAllModsButton";
		public static string ModTitleText = "ModTitleText";
		public static string OpenInWorkshop = "OpenInWorkshop";
		public static string OpenWorkshop = "OpenWorkshop";
		public static string ModCheckbox = "ModCheckbox";
		public static string ModUnoptimisedIcon = "ModUnoptimisedIcon";
		public static string ModInfoMainText = "ModInfoMainText";
		public static string DragLine = "DragLine";
		public static string SaveDetailsText = "SaveDetailsText";
		public static string SaveLoadTitle = "SaveLoadTitle";
		public static string DeleteSaveButton = "DeleteSaveButton";
		public static string JsonBox = "JsonBox";
		public static string ReverseButton = "ReverseButton";
		public static string AddFieldButton = "AddFieldButton";
		public static string DarkerBackground = "DarkerBackground";
		public static string KeyAssignmentEscapeTooltip = "KeyAssignmentEscapeTooltip";
		public static string LevelItemText = "LevelItemText";
		public static string LevelItemBackground = "LevelItemBackground";
		public static string LevelItemOverlay = "LevelItemOverlay";
		public static string LevelItemDesc = "LevelItemDesc";
		public static string DifficultyTitle = "DifficultyTitle";
		public static string DifficultyButtons = "DifficultyButtons";
		public static string SandboxButton = "SandboxButton";
		public static string UploadToWorkshop = "UploadToWorkshop";
		public static string UploadProgress = "UploadProgress";
		/// <summary>
		/// Field order does not follow registration order; ContextPanel and DateAndTimeControls,
		/// for example, are declared in a different sequence than Init registers them. The order
		/// has no effect because every AddStyle call names its key explicitly.
		/// </summary>
		public static string GameUI = "GameUI";
		public static string MiniTitle = "MiniTitle";
		public static string MiniMiniTitle = "MiniMiniTitle";
		public static string StatColumns = "StatColumns";
		public static string OutlineButton = "OutlineButton";
		public static string GameBar = "GameBar";
		public static string ResourcesBackground = "ResourcesBackground";
		public static string ResourceDivider = "ResourceDivider";
		public static string DateAndTimeControls = "DateAndTimeControls";
		public static string GameBarButtons = "GameBarButtons";
		public static string MessageButton = "MessageButton";
		public static string ContextPanel = "ContextPanel";
		public static string ResearchBar = "ResearchBar";
		public static string MoneyButton = "MoneyButton";
		public static string TopRightButtons = "TopRightButtons";
		public static string InGameMenu = "InGameMenu";
		public static string BuildWindow = "BuildWindow";
		public static string PlaceButtonGridBackground = "PlaceButtonGridBackground";
		public static string PlaceButtonGridScrollView = "PlaceButtonGridScrollView";
		public static string BuildGridButtons = "BuildGridButtons";
		public static string CollapsibleHeading = "CollapsibleHeading";
		public static string InfoButton = "InfoButton";
		public static string CategoryButtons = "CategoryButtons";
		public static string BuildWindowInfoPanel = "BuildWindowInfoPanel";
		public static string BuildWindowInfoPanelTitle = "BuildWindowInfoPanelTitle";
		public static string BuildWindowInfoPanelTags = "BuildWindowInfoPanelTags";
		public static string BuildWindowInfoDesc = "BuildWindowInfoDesc";
		public static string BuildWindowMiniTitle = "BuildWindowMiniTitle";
		public static string ItemCountButton = "ItemCountButton";
		public static string ItemOrder = "ItemOrder";
		public static string AnimalCount = "AnimalCount";
		public static string Search = "Search";
		public static string WhiteCircleToggle = "WhiteCircleToggle";
		public static string ResearchWindowBackground = "ResearchWindowBackground";
		public static string ResearchObjectButton = "ResearchObjectButton";
		public static string ResearchNextButton = "ResearchNextButton";
		public static string ResearchRankTab = "ResearchRankTab";
		public static string AlreadyUnlockedSpacer = "AlreadyUnlockedSpacer";
		public static string RecentThoughts = "RecentThoughts";
		public static string RankText = "RankText";
		public static string RankTextSmall = "RankTextSmall";
		public static string RatingText = "RatingText";
		public static string GuestCountText = "GuestCountText";
		public static string RankTextRankUp = "RankTextRankUp";
		public static string RatingTextRankUp = "RatingTextRankUp";
		public static string AvailableAtNextRank = "AvailableAtNextRank";
		public static string RankUpButton = "RankUpButton";
		public static string NewlyAvailableItems = "NewlyAvailableItems";
		public static string RankUpScrollBar = "RankUpScrollBar";
		public static string ThoughtAnalysisToggles = "ThoughtAnalysisToggles";
		public static string CashflowText = "CashflowText";
		public static string StickerItem = "StickerItem";
		public static string CostBuildInfo = "CostBuildInfo";
		public static string DayAnnouncerText = "DayAnnouncerText";
		public static string MessageAreaBackground = "MessageAreaBackground";
		public static string MessageText = "MessageText";
		public static string MessageCloseButton = "MessageCloseButton";
		public static string MessageReply = "MessageReply";
		public static string MessageChosenReply = "MessageChosenReply";
		public static string MessageListBackground = "MessageListBackground";
		public static string MessageListToggleButtonsBackground = "MessageListToggleButtonsBackground";
		public static string MessageListToggleButtons = "MessageListToggleButtons";
		public static string MessageListRow = "MessageListRow";
		public static string MessageDeleteButton = "MessageDeleteButton";
		public static string Window = "Window";
		public static string TitleBar = "TitleBar";
		public static string DismissButton = "DismissButton";
		public static string WindowTopLine = "WindowTopLine";
		public static string WindowTabs = "WindowTabs";
		public static string WindowDropdown = "WindowDropdown";
		public static string WindowDropdownScrollbar = "WindowDropdownScrollbar";
		public static string WindowDropdownButtonBackground = "WindowDropdownButtonBackground";
		public static string WindowSliderTitle = "WindowSliderTitle";
		public static string WindowSlider = "WindowSlider";
		public static string TitleBarCheckBox = "TitleBarCheckBox";
		public static string StaffTitle = "StaffTitle";
		public static string StaffSubTitle = "StaffSubTitle";
		public static string StaffSalary = "StaffSalary";
		public static string StaffSalaryInWindow = "StaffSalaryInWindow";
		public static string StaffDesc = "StaffDesc";
		public static string StaffContentBackground = "StaffContentBackground";
		public static string StaffRowBackground = "StaffRowBackground";
		public static string CurrentTaskText = "CurrentTaskText";
		public static string HireTabBottomBar = "HireTabBottomBar";
		public static string HireButton = "HireButton";
		public static string FireButton = "FireButton";
		public static string CancelButton = "CancelButton";
		public static string LevelUpText = "LevelUpText";
		public static string ZoneButton = "ZoneButton";
		public static string ExitFromZoneTool = "ExitFromZoneTool";
		public static string StaffTooltip = "StaffTooltip";
		public static string StaffTooltipUnderText = "StaffTooltipUnderText";
		public static string TaskFilterToggle = "TaskFilterToggle";
		public static string AccessoryToggle = "AccessoryToggle";
		public static string AccessoryPanel = "AccessoryPanel";
		public static string ManageStaffSortScrollbarSpacer = "ManageStaffSortScrollbarSpacer";
		public static string ManageStaffSortButtons = "ManageStaffSortButtons";
		public static string StaffLevelUpPlusButton = "StaffLevelUpPlusButton";
		public static string StaffLevelUpPlusButtonDisabled = "StaffLevelUpPlusButtonDisabled";
		public static string AnimalRow = "AnimalRow";
		public static string AnimalRowBackground = "AnimalRowBackground";
		public static string DaySummaryTableBackground = "DaySummaryTableBackground";
		public static string DaySummaryTableHighlight = "DaySummaryTableHighlight";
		public static string DaySummaryBottomBar = "DaySummaryBottomBar";
		public static string MoneySummaryPage = "MoneySummaryPage";
		public static string MoneySummaryCosts = "MoneySummaryCosts";
		public static string MoneySummaryTitle = "MoneySummaryTitle";
		public static string RatingSummaryPage = "RatingSummaryPage";
		public static string RatingSummaryOnBar = "RatingSummaryOnBar";
		public static string RatingSummaryNextLevelCircle = "RatingSummaryNextLevelCircle";
		public static string RatingSummaryTitle = "RatingSummaryTitle";
		public static string RatingBox = "RatingBox";
		public static string RatingBoxTitle = "RatingBoxTitle";
		public static string RatingBoxAverage = "RatingBoxAverage";
		public static string RatingBoxLabel = "RatingBoxLabel";
		public static string RatingBoxRating = "RatingBoxRating";
		public static string RatingTotal = "RatingTotal";
		public static string RatingUnlockedAt = "RatingUnlockedAt";
		public static string RatingTotalLabel = "RatingTotalLabel";
		public static string Portrait = "Portrait";
		public static string PortraitBar = "PortraitBar";
		public static string ObjectWindowName = "ObjectWindowName";
		public static string ObjectWindowType = "ObjectWindowType";
		public static string TraitBar = "TraitBar";
		public static string TalentBar = "TalentBar";
		public static string SkillBar = "SkillBar";
		public static string ContentsGridButtons = "ContentsGridButtons";
		public static string ObjectGridBackground = "ObjectGridBackground";
		public static string MoodBar = "MoodBar";
		public static string WaterQualityText = "WaterQualityText";
		public static string GrowthBar = "GrowthBar";
		public static string NextTalk = "NextTalk";
		public static string ObjectButton = "ObjectButton";
		public static string FoodChart = "FoodChart";
		public static string FoodChartBox = "FoodChartBox";
		public static string CheckBox = "CheckBox";
		/// <summary>
		/// This field's value is "ObjectiveRowBackground" rather than its own name, so that string
		/// is the key Init registers. Lookups by literal must use the value, not the field name.
		/// </summary>
		public static string ObjectiveRow = "ObjectiveRowBackground";
		public static string ObjectiveRowInfoButton = "ObjectiveRowInfoButton";
		public static string SkipButton = "SkipButton";
		public static string ObjectiveToggle = "ObjectiveToggle";
		public static string ObjectivesTitleBar = "ObjectivesTitleBar";
		public static string ObjectiveAbandonButton = "ObjectiveAbandonButton";
		public static string TooltipStyle = "TooltipStyle";
		public static string TankWorldUI = "TankWorldUI";
		public static string FedTextTankWorldUI = "FedTextTankWorldUI";
		public static string StaffWorldUI = "StaffWorldUI";
		public static string ItemCountBar = "ItemCountBar";
		public static string TaskBubble = "TaskBubble";
		public static string TaskProgressBar = "TaskProgressBar";
		public static string InfoBubble = "InfoBubble";
		public static string TaskSkillNumber = "TaskSKillNumber";
		public static string NotificationStyle = "NotificationStyle";
		public static string ContextMenu = "ContextMenu";
		public static string ConfirmationDialog = "ConfirmationDialog";
		public static string ConfirmationDialogButtons = "ConfirmationDialogButtons";
		public static string ConfirmationDialogMainBackground = "ConfirmationDialogMainBackground";
		public static string CustomResolutionDialog = "CustomResolutionDialog";
		public static string ChangeHoverStatColumns = "ChangeHoverStatColumns";
		public static string VendingMachinePriceText = "VendingMachinePriceText";
		public static string VendingMachinePriceToggle = "VendingMachinePriceToggle";
		public static string LikesDislikes = "LikesDislikes";
		public static string Likes = "Likes";
		public static string Dislikes = "Dislikes";
		public static string PodiumTalkButton = "PodiumTalkButton";
		public static string BestFit = "BestFit";
		public static string NoWrap = "NoWrap";
		public static string EmphasisValue = "EmphasisValue";
		/// <summary>
		/// Init registers this style under "LargerText", the field's value, rather than under the
		/// field's name.
		/// </summary>
		public static string WindowLargeText = "LargerText";
		public static string SmallCapLabel = "SmallCapLabel";
		public static string LedgerWindowStyle = "LedgerWindowStyle";
		public static string LedgerToggles = "LedgerToggles";
		public static string LedgerTable = "LedgerTable";
		public static string LedgerRow = "LedgerRow";
		public static string LedgerDivider = "LedgerDivider";
		public static string EditorTree = "EditorTree";
		public static string TransitionScreen = "TransitionScreen";
		public static string LoadingScreen = "LoadingScreen";
		public static string LoadingScreenSubText = "LoadingScreenSubText";
		public static string FloatText = "FloatText";
		public static string DiagnosticUI = "DiagnosticUI";
		public static string ThoughtBubble = "ThoughtBubble";
		public static string TopWindowBar = "TopWindowBar";
		public static string EmergencyWarningButton = "EmergencyWarningButton";
		/// <summary>
		/// Credits closes the list of keys and pairs with the last AddStyle call in Init.
		/// </summary>
		public static string Credits = "Credits";

}
