/*
 * Base for row templates. The constructor calls the subclass's BuildTemplate, so the template
 * exists once construction ends; GetTemplate falls back to an empty DataTemplate.
 */
using Xamarin.Forms;

namespace BridgeApp.View.ItemTemplates
{
    abstract public class BaseItemTemplate : BindableObject
    {
        protected DataTemplate _template;
        protected ResourceProvider _resProvider = ResourceProvider.GetInstance();

        public BaseItemTemplate()
        {
            BuildTemplate();
        }

        protected abstract void BuildTemplate();

        virtual public DataTemplate GetTemplate()
        {
            if (_template == null) return new DataTemplate();
            return _template;
        }
    }
}
