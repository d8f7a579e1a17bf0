// What ContextMenuPopup answers.
public enum ContextMenuResult
{
	NONE,
	CANCEL,
	INFO,
	SWAP,
}
