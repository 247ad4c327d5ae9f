// Named in the Endure files' usings; Endure.Json does the work.
namespace Endure.JsonFx.Json
{
}
