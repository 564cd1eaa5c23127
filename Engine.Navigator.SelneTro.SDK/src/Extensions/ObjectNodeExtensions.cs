/*
 * Classifies an object-node request by the prefix of its object id, and extracts the Sense object
 * id from that id.
 */
using Garvovex.Reporting.Engine.Messages.Requests;

namespace Engine.Navigator.SelneTro.SDK.Extensions
{
    public static class ObjectNodeExtensions
    {
        // Obtain the specific node type of the request instance
        public static ObjectType GetObjectType(this IObjectNodeRequest request)
        {
            var id = request.ObjectId;

            // Prefixes are tested in this order and the first match wins. Reordering changes the
            // results if one prefix begins with another.
            if (id.StartsWith(Constants.FieldIdPrefix))
                return ObjectType.Field;

            if (id.StartsWith(Constants.VariableIdPrefix))
                return ObjectType.Variable;

            if (id.StartsWith(Constants.SheetIdPrefix))
                return ObjectType.Sheet;

            if (id.StartsWith(Constants.SheetObjectIdPrefix))
                return ObjectType.SheetObject;

            if (id.StartsWith(Constants.ReportIdPrefix))
                return ObjectType.Report;

            // An id that matches none of the prefixes falls through to Unknown.
            return ObjectType.Unknown;
        }

        public static string GetSenseObjectId(this IObjectNodeRequest request)
        {
            // Leaves the parsing of the id to the ExtractObjectID string extension.
            return request.ObjectId.ExtractObjectID();
        }
    }
}
