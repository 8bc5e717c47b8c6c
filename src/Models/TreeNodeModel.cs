/*
 * Extends a knowledge base entity with its child nodes, so entries form a recursive tree.
 */
using System.Collections.Generic;
using NovelDB.KnowledgeBaseDB;
using NovelDBDefine;

namespace NovelReport.Models
{
    public class TreeNodeModel : KnowledgeBaseEntity
    {
        public List<TreeNodeModel> Children { get; set; }
    }
}
