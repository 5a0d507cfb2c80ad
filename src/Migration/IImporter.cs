/*
 * Contract for one import step, run against a shared ImportContext.
 */
namespace Octopus.Tools.Migration
{
    public interface IImporter
    {
        void Import(ImportContext context);
    }
}
