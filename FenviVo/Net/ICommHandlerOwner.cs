/*
 * Lets a CommHandler be handed to its owner's RemoveFromList method.
 */
namespace FenviVo.Net
{
    public interface ICommHandlerOwner
    {
        void RemoveFromList(CommHandler commHandler);
    }
}
