// Stand-in for Rewired: IControllerTemplate and IControllerTemplateAxis, the controller template interfaces that the game's templates extend.
namespace Rewired
{
	public interface IControllerTemplate
	{
	}

	public interface IControllerTemplateAxis
	{
	}
}
