/*
 * Holds an optional mediator for subclasses, set at construction or later through SetMediator.
 */
namespace xknx.mediator
{
    public class BaseComponent
    {
        protected IMediator _mediator;

        public BaseComponent(IMediator mediator = null)
        {
            this._mediator = mediator;
        }

        public void SetMediator(IMediator mediator)
        {
            this._mediator = mediator;
        }
    }
}
