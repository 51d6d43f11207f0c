/*
 * Declares a TaskResult subtype that adds no members of its own.
 */
using Cyai.ProjectTEK.CommandFrame;

namespace Evvalix
{
    public class RiceCookerResult : TaskResult
    {
    }
}
