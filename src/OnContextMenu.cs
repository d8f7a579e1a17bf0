// The choice made in ContextMenuPopup.
public delegate void OnContextMenu(ContextMenuResult result);
