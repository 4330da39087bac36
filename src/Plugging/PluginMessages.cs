/*
 * Names the kinds of plugin message as enum members. No member sets a value, so each one takes its
 * position, counting from zero at ActivateCallback. Inserting, removing or reordering a member
 * therefore changes the number of every member after it.
 */
namespace ValvaRio.CognitionMaster.Plugging {
	/// <summary>
	/// Represents plugin messages
	/// </summary>
	public enum PluginMessages {
		ActivateCallback,
		AddImageFormat,
		AddModifierKey,
		BrowseImageFile,
		ClientSizeChanged,
		CloseImageFile,
		CreateContextMenuEntry,
		CreateExportMenuEntry,
		CreateExtrasMenuEntry,
		CreateFileMenuEntry,
		CreateHelpMenuEntry,
		CreateImportMenuEntry,
		CreateMainMenuEntry,
		CreateTabContainer,
		CreateViewMenuEntry,
		CursorChanged,
		DisplayedImageChanged,
		Focus,
		GetImageFile,
		GetImageFormat,
		GetLayers,
		GotFocus,
		ImageFileClosed,
		ImageFileClosing,
		ImageFileOpened,
		InitializeProperties,
		ItemClicked,
		KeyDown,
		KeyPress,
		KeyUp,
		Load,
		LostFocus,
		MouseClick,
		MouseDoubleClick,
		MouseDown,
		MouseEnter,
		MouseEnterObject,
		MouseLeave,
		MouseLeaveObject,
		MouseMove,
		MouseUp,
		MouseWheel,
		OpenImageFile,
		Paint,
		PaintBuffer,
		PointToClient,
		PointToImage,
		PointToScreen,
		ProgramClosing,
		Ready,
		RectangleToClient,
		RectangleToImage,
		RectangleToScreen,
		Refresh,
		RefreshBuffer,
		Release,
		ReleaseTabContainer,
		RemoveImageFormat,
		RemoveModifierKey,
		SelectedLayerChanged,
		SelectedObjectsChanged,
		SetContextMenu,
		SetCursor,
		SetDisplayedImage,
		SetLayers,
		SetSelectedObjects,
		ShowTab,
		TryExecute,
		TryExecuteArgs,
		/// <summary>
		/// As the last member, a member appended after this one takes the next number and leaves
		/// existing values unchanged.
		/// </summary>
		TryOpenImageFile
	}
}
