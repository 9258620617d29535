// Stand-in for the CAD host (not rebuilt): a drawing document (.idw or .dwg). Its file holds,
// besides the property sets, "[sheet <name>]" sections and, per sheet, its views, parts lists,
// dimensions, title block and border. The host command that copies the model's iProperties into it.
using Inventor;

namespace Host
{
    public partial class DrawingDocument : Document
    {
        internal DrawingDocument(Application application) : base(application, DocumentTypeEnum.kDrawingDocumentObject)
        {
            SubType = "{BBF9FDF1-52DC-11D0-8C04-0800090BE8EC}";
        }

        internal override string DefaultBaseName => "Drawing";
    }

    /// <summary>Copies the iProperties of the model in the active drawing's first view into the drawing's property sets.</summary>
    public partial class UpdateCopiedModelPropertiesCommand : ControlDefinition
    {
        internal UpdateCopiedModelPropertiesCommand(Application application)
            : base(application, "UpdateCopiedModeliPropertiesCmd", "UpdateCopiedModeliPropertiesCmd")
        {
        }

        protected override void OnExecuted()
        {
            if (m_application.ActiveHostDocument is not DrawingDocument drawing
                || drawing.HostSheets.Items.SelectMany(s => s.HostViews.Items).FirstOrDefault()?.Model is not Document model)
            {
                return;
            }

            drawing.Change(() =>
            {
                foreach (PropertySet set in model.HostPropertySets.Items)
                {
                    PropertySet target = drawing.HostPropertySets.Items.FirstOrDefault(s => s.Name == set.Name);
                    if (target == null)
                    {
                        continue;
                    }

                    foreach (Property property in set.Items)
                    {
                        (target.FindByName(property.Name) ?? target.AddProperty(property.Name, "", target.NextPropId())).SetStoredValue(property.Value);
                    }
                }
            });
        }
    }
}
