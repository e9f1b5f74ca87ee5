/*
 * Handles one dragged item for a given drag event type and returns a bool.
 */
namespace PelteMex.Rubicon.Input.DragHandlers
{
    public interface IDragItemHandler
    {
        bool ProcessDragItem(DragItem item, DragEventType eventType, DataObjectHelper dataObjectHelper);
    }
}
