// Stand-in for Rewired's controller templates: a device seen through a generic layout, and one of its axes.
namespace Rewired
{
    public interface IControllerTemplate
    {
    }

    public interface IControllerTemplateAxis
    {
    }
}
