#pragma warning disable 1591

namespace DBWedgeMvc.Pages
{
    #line hidden
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Razor;
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
    #nullable restore
#line 1 "E:\source\SDBC\Views\Pages\_SinkList.cshtml"
using System;

#line default
#line hidden
#nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"efd4a3613e54e2b8248f79c1023a0026e93515febdd6445d3d29b9dc4739b809", @"/Pages/_SinkList.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"91b3b50f427c95b08d89c9307a55767cab5fcd997ff54eced6be92ccef0e522b", @"/Pages/_ViewImports.cshtml")]
    public class Pages__SinkList : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("<div id=\"section-sinklist\">\r\n  <div id=\"sinks\">\r\n    <h2 class=\"configured\" style=\"display:none;\">Endpoints</h2>\r\n    <h2 class=\"not-configured\" style=\"margin-top: 0px;\">No Endpoints</h2>\r\n    <div class=\"sink-list\">\r\n    </div>\r\n    <div class=\"button add-sink\">\r\n      <a class=\"icon-control with-text ld-ext-right\" title=\"Add New\">\r\n        <svg fill=\"#000000\" height=\"100%\" viewBox=\"0 0 24 24\" width=\"100%\" xmlns=\"http://www.w3.org/2000/svg\">\r\n          <path d=\"M0 0h24v24H0z\" fill=\"none\" />\r\n          <path d=\"M13 7h-2v4H7v2h4v4h2v-4h4v-2h-4V7zm-1-5C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 18c-4.41 0-8-3.59-8-8s3.59-8 8-8 8 3.59 8 8-3.59 8-8 8z\" />\r\n        </svg>\r\n        <span class=\"icon-text\">Add</span>\r\n        <div class=\"ld ld-ball ld-flip\"></div>\r\n      </a>\r\n    </div>\r\n    \r\n  </div>\r\n  <div id=\"promotions\">\r\n    <a class=\"promotionLink\" href=\"https://barcode.example\" target=\"_blank\">\r\n      <div class=\"servicePromotion barcodeGenerator\">\r\n        <div class=\"icon\">\r\n      ");
            WriteLiteral(@"    <svg version=""1.1"" id=""Layer_1"" xmlns=""http://www.w3.org/2000/svg""
               xmlns:xlink=""http://www.w3.org/1999/xlink"" x=""0px"" y=""0px"" width=""36px"" height=""36px""
               viewBox=""0 0 36 36"" enable-background=""new 0 0 36 36"" xml:space=""preserve"">
            <g>
              <rect x=""0.5"" y=""3.996"" fill=""#FFFFFF"" width=""2.938"" height=""27.972"" />
              <rect x=""6.858"" y=""3.996"" fill=""#FFFFFF"" width=""2"" height=""27.972"" />
              <rect x=""11.904"" y=""3.996"" fill=""#FFFFFF"" width=""3.729"" height=""27.972"" />
              <rect x=""18.984"" y=""3.996"" fill=""#FFFFFF"" width=""1.437"" height=""27.972"" />
              <rect x=""23.26"" y=""3.996"" fill=""#FFFFFF"" width=""2.247"" height=""27.972"" />
              <rect x=""28.613"" y=""3.996"" fill=""#FFFFFF"" width=""1.62"" height=""27.972"" />
              <rect x=""32.94"" y=""3.996"" fill=""#FFFFFF"" width=""2.56"" height=""27.972"" />
            </g>
          </svg>
        </div>
        <div class=""text"">Generate Barcodes Online</div></div></a><br/>");
            WriteLiteral(@"
    <a class=""promotionLink"" href=""https://qrcode.example"" target=""_blank"">
      <div class=""servicePromotion qrcodeGenerator"">
        <div class=""icon"">
          <svg version=""1.1"" id=""Layer_1"" xmlns=""http://www.w3.org/2000/svg""
               xmlns:xlink=""http://www.w3.org/1999/xlink"" x=""0px"" y=""0px"" width=""36px"" height=""36px""
               viewBox=""0 0 36 36"" enable-background=""new 0 0 36 36"" xml:space=""preserve"">
            <g id=""layer3_4_"" transform=""translate(0,-496)"">
              <g id=""g4177_4_"" transform=""translate(-0.888887,0)"">
                <path id=""rect4213_4_"" fill=""#FFFFFF""
                      d=""M1.458,496.5l-0.029,15.876l15.874,0.039l0.031-15.875L1.458,496.5z M4.628,499.682
                         l9.528,0.019l-0.018,9.528l-9.53-0.02L4.628,499.682z M7.799,502.868l-0.01,3.175l3.178,0.004l0.004-3.174L7.799,502.868z"" />
                <path id=""rect4213-5_4_"" fill=""#FFFFFF"" d=""M1.418,515.558l-0.029,15.879l15.879,0.026l0.026-15.878L1.418,515.558z
                  ");
            WriteLiteral(@"        M4.591,518.737l9.528,0.021l-0.02,9.526l-9.528-0.02L4.591,518.737z M7.759,521.922l-0.005,3.175l3.175,0.004l0.004-3.173
                          L7.759,521.922z"" />
                <path id=""rect4213-5-7_4_"" fill=""#FFFFFF"" d=""M20.511,496.543l-0.032,15.876l15.881,0.029l0.029-15.872L20.511,496.543z
                          M23.681,499.721l9.524,0.024l-0.019,9.527l-9.528-0.019L23.681,499.721z M26.845,502.907v3.174l3.174,0.005l0.01-3.175
                          L26.845,502.907z"" />
                <path id=""path4316_4_"" fill=""#FFFFFF"" d=""M20.47,515.592l-0.027,15.884l3.181,0.004v-3.175l3.176,0.009l0.007-3.179l-3.175-0.011
                          l0.008-3.167l6.346,0.014l-0.005,3.168l6.353,0.017l0.021-9.524l-3.184-0.012v3.179l-6.356-0.014l0.013-3.175L20.47,515.592z
                          M26.799,528.313l-0.011,3.177h3.182l0.006-3.175L26.799,528.313z M33.155,528.315l-0.01,3.185h3.169l0.008-3.171L33.155,528.315z
                          "" />
              </g>
            </g>
          </s");
            WriteLiteral(@"vg>
        </div>
        <div class=""text"">Generate QR Codes Online</div></div></a><br/>
    <a class=""promotionLink"" href=""https://label.example"" target=""_blank"">
      <div class=""servicePromotion labelGenerator"">
        <div class=""icon"">
          <svg version=""1.1"" id=""Layer_1"" xmlns=""http://www.w3.org/2000/svg""
               xmlns:xlink=""http://www.w3.org/1999/xlink"" x=""0px"" y=""0px"" width=""36px"" height=""36px""
               viewBox=""0 0 36 36"" enable-background=""new 0 0 36 36"" xml:space=""preserve"">
            <path fill=""#FFFFFF"" d=""M0.5,4.104v27.912h35V4.104H0.5z M19.354,9.964V8.892h13.503v1.073H19.354z M32.848,12.294v12.714h-1.44
                       V12.294H32.848z M28.677,12.294v12.714h-0.988V12.294H28.677z M25.201,12.294v12.714h-1.655V12.294H25.201z M19.312,6.592h13.503
                       v1.073H19.312V6.592z M19.263,12.294h1.692v12.714h-1.692V12.294z M3.463,6.592h13.252v3.331H3.463V6.592z M16.707,12.294v12.714
                       h-1.084V12.294H16.707z M13.385,12.294v1");
            WriteLiteral(@"2.714h-1.559V12.294H13.385z M9.188,12.294v12.714H7.955V12.294H9.188z M5.26,12.294v12.712
                       H3.527V12.294H5.26z M32.91,29.654H3.463v-2.279H32.91V29.654z"" />
          </svg>
        </div>
        <div class=""text"">Generate Labels Online</div></div></a><br/>
  </div>
</div>

<div class=""notification"" id=""fileLocationContainer"">
  <div class=""fileLocationBody"">
    <div class=""notificationClose""><svg fill='#000000' height='16' viewBox='0 0 24 24' width='16' xmlns='http://www.w3.org/2000/svg'> <path d='M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z' /> <path d='M0 0h24v24H0z' fill='none' /> </svg></div>
    <div id=""fileLocationText"">
      <h1>File Location</h1>
      <p>To open the demo database in Microsoft Access copy the location below into your clipboard and paste the path into Windows Explorer.</p>

      <div class=""clipboard-container"">
        <input id=""fileLocation"" type=""text"" readonly />
        <a class=""c");
            WriteLiteral(@"lipboard"" title=""Copy to Clipboard"" data-clipboard-target=""#fileLocation"">
          <svg xmlns=""http://www.w3.org/2000/svg"" width=""24"" height=""24"" viewBox=""0 0 24 24"">
            <path fill=""none"" d=""M0 0h24v24H0V0z"" />
            <path d=""M16 1H4c-1.1 0-2 .9-2 2v14h2V3h12V1zm-1 4H8c-1.1 0-1.99.9-1.99 2L6 21c0 1.1.89 2 1.99 2H19c1.1 0 2-.9 2-2V11l-6-6zM8 21V7h6v5h5v9H8z"" />
          </svg>
        </a>
        <div class=""clipboard-success"">
          <svg xmlns=""http://www.w3.org/2000/svg"" width=""24"" height=""24"" viewBox=""0 0 24 24"">
            <path fill=""none"" d=""M0 0h24v24H0V0z"" />
            <path fill=""green"" d=""M9 16.17L5.53 12.7c-.39-.39-1.02-.39-1.41 0-.39.39-.39 1.02 0 1.41l4.18 4.18c.39.39 1.02.39 1.41 0L20.29 7.71c.39-.39.39-1.02 0-1.41-.39-.39-1.02-.39-1.41 0L9 16.17z"" />
          </svg>
        </div>
      </div>
    </div>
  </div>
</div>

<div class=""notification"" id=""sinkTypeContainer"">
  <div class=""sinkTypeBody"">
    <div class=""notificationClose""><svg fill='#00000");
            WriteLiteral(@"0' height='16' viewBox='0 0 24 24' width='16' xmlns='http://www.w3.org/2000/svg'> <path d='M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z' /> <path d='M0 0h24v24H0z' fill='none' /> </svg></div>
    <div id=""sinkTypeText"">
      <h1>Choose Type</h1>
     
    </div>
    <div class=""button add-sink-odbc"">
      <a class=""icon-control with-text ld-ext-right"" title=""Add ODBC Endpoint"">
        <svg fill=""#000000"" height=""100%"" viewBox=""0 0 24 24"" width=""100%"" xmlns=""http://www.w3.org/2000/svg"">
          <path d=""M0 0h24v24H0z"" fill=""none"" />
          <path d=""M13 7h-2v4H7v2h4v4h2v-4h4v-2h-4V7zm-1-5C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 18c-4.41 0-8-3.59-8-8s3.59-8 8-8 8 3.59 8 8-3.59 8-8 8z"" />
        </svg>
        <span class=""icon-text"">Add ODBC Endpoint</span>
        <div class=""ld ld-ball ld-flip""></div>
      </a>
    </div>
    
    <div class=""button add-sink-script"">
      <a class=""icon-control with-text");
            WriteLiteral(@" ld-ext-right"" title=""Add Script Endpoint"">
        <svg fill=""#000000"" height=""100%"" viewBox=""0 0 24 24"" width=""100%"" xmlns=""http://www.w3.org/2000/svg"">
          <path d=""M0 0h24v24H0z"" fill=""none"" />
          <path d=""M13 7h-2v4H7v2h4v4h2v-4h4v-2h-4V7zm-1-5C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 18c-4.41 0-8-3.59-8-8s3.59-8 8-8 8 3.59 8 8-3.59 8-8 8z"" />
        </svg>
        <span class=""icon-text"">Add Script Endpoint</span>
        <div class=""ld ld-ball ld-flip""></div>
      </a>
    </div>

    <div class=""button add-sink-group"">
      <a class=""icon-control with-text ld-ext-right"" title=""Add Group"">
        <svg fill=""#000000"" height=""100%"" viewBox=""0 0 24 24"" width=""100%"" xmlns=""http://www.w3.org/2000/svg"">
          <path d=""M0 0h24v24H0z"" fill=""none"" />
          <path d=""M13 7h-2v4H7v2h4v4h2v-4h4v-2h-4V7zm-1-5C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 18c-4.41 0-8-3.59-8-8s3.59-8 8-8 8 3.59 8 8-3.59 8-8 8z"" />
        </svg>
        <");
            WriteLiteral(@"span class=""icon-text"">Add Group</span>
        <div class=""ld ld-ball ld-flip""></div>
      </a>
    </div>
  </div>
</div>

<template id=""sink_template_odbc"" style=""display: none;"">
  <div");
            BeginWriteAttribute("id", " id=\"", 9414, "\"", 9419, 0);
            EndWriteAttribute();
            WriteLiteral(" class=\"sink odbc-sink\">\r\n    <div class=\"moveHandleContainer\">\r\n      <div class=\"moveHandle\"></div>\r\n    </div>\r\n    <div class=\"inputs\">\r\n      <div>\r\n        <input class=\"sink-type\" type=\"hidden\" value=\"ODBC\" />\r\n      </div>\r\n      <div>\r\n        <h2>New ODBC Endpoint</h2>\r\n        <input class=\"sink-name\" type=\"text\"");
            BeginWriteAttribute("value", " value=\"", 9745, "\"", 9753, 0);
            EndWriteAttribute();
            WriteLiteral(" placeholder=\"Endpoint Name\" />\r\n      </div>\r\n      <div class=\"collapsible-inputs\">\r\n        <div>\r\n          <input class=\"sink-connectionString\" type=\"text\"");
            BeginWriteAttribute("value", " value=\"", 9914, "\"", 9922, 0);
            EndWriteAttribute();
            WriteLiteral(" placeholder=\"Connection String\" />\r\n        </div>\r\n        <div>\r\n          <textarea rows=\"3\" class=\"sink-sqlStatement\" type=\"text\"");
            BeginWriteAttribute("value", " value=\"", 10057, "\"", 10065, 0);
            EndWriteAttribute();
            WriteLiteral(" placeholder=\"SQL Statement\"></textarea>\r\n        </div>\r\n        <div>\r\n          <textarea rows=\"5\" class=\"sink-comments\" type=\"text\"");
            BeginWriteAttribute("value", " value=\"", 10201, "\"", 10209, 0);
            EndWriteAttribute();
            WriteLiteral(" placeholder=\"Comments\"></textarea>\r\n        </div>\r\n        <div>\r\n          <input class=\"sink-supportedActions\" type=\"text\"");
            BeginWriteAttribute("value", " value=\"", 10336, "\"", 10344, 0);
            EndWriteAttribute();
            WriteLiteral(" placeholder=\"Supported Actions\" />\r\n        </div>\r\n        <div style=\"display: none;\">\r\n          <input class=\"sink-table\" type=\"text\"");
            BeginWriteAttribute("value", " value=\"", 10483, "\"", 10491, 0);
            EndWriteAttribute();
            WriteLiteral(" placeholder=\"TableName\" />\r\n        </div>\r\n        <div style=\"display: none;\">\r\n          <input class=\"sink-fieldMapping\" type=\"text\"");
            BeginWriteAttribute("value", " value=\"", 10629, "\"", 10637, 0);
            EndWriteAttribute();
            WriteLiteral(" placeholder=\"Field Mapping\" />\r\n        </div>\r\n      </div>\r\n    </div>\r\n    <div class=\"controls-container\">\r\n      <div class=\"controls-wrapper\">\r\n        <div class=\"remove-wrapper\">\r\n          <span>Remove this endpoint?</span>\r\n          <a class=\"confirm button\" title=\"Yes\">Yes</a>\r\n          <a class=\"cancel button\" title=\"Cancel\">Cancel</a>\r\n        </div>\r\n      </div>\r\n    </div>\r\n    <div class=\"error\">\r\n    </div>\r\n    <div class=\"controls left\">\r\n      <a class=\"expand icon-control\" title=\"Expand\">\r\n        <svg class=\"img-expand\" xmlns=\"http://www.w3.org/2000/svg\" height=\"100%\" viewBox=\"0 0 24 24\" width=\"100%\" fill=\"#000000\"><path d=\"M0 0h24v24H0z\" fill=\"none\" /><path d=\"M7 10l5 5 5-5z\" /></svg>\r\n        <svg class=\"img-collapse\" xmlns=\"http://www.w3.org/2000/svg\" height=\"100%\" viewBox=\"0 0 24 24\" width=\"100%\" fill=\"#000000\"><path d=\"M0 0h24v24H0z\" fill=\"none\" /><path d=\"M7 14l5-5 5 5z\" /></svg>\r\n      </a>\r\n    </div>\r\n    <div class=\"controls right\">\r\n      <a class=\"clear icon-control\" titl");
            WriteLiteral(@"e=""Clear Error"">
        <svg class=""img-clear"" fill=""#000000"" height=""100%"" viewBox=""0 0 24 24"" width=""100%"" xmlns=""http://www.w3.org/2000/svg"">
          <path d=""M0 0h24v24H0z"" fill=""none"" />
          <path d=""M20 18.69L7.84 6.14 5.27 3.49 4 4.76l2.8 2.8v.01c-.52.99-.8 2.16-.8 3.42v5l-2 2v1h13.73l2 2L21 19.72l-1-1.03zM12 22c1.11 0 2-.89 2-2h-4c0 1.11.89 2 2 2zm6-7.32V11c0-3.08-1.64-5.64-4.5-6.32V4c0-.83-.67-1.5-1.5-1.5s-1.5.67-1.5 1.5v.68c-.15.03-.29.08-.42.12-.1.03-.2.07-.3.11h-.01c-.01 0-.01 0-.02.01-.23.09-.46.2-.68.31 0 0-.01 0-.01.01L18 14.68z"" />
        </svg>
      </a>
      <a class=""fileLocation icon-control"" data-filelocation="""" title=""File Location"">
        <svg fill=""#000000"" height=""100%"" viewBox=""0 0 24 24"" width=""100%"" xmlns=""http://www.w3.org/2000/svg"">
          <path d=""M0 0h24v24H0V0z"" fill=""none"" />
          <path d=""M19 19H5V5h7V3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2v-7h-2v7zM14 3v2h3.59l-9.83 9.83 1.41 1.41L19 6.41V10h2V3h-7z"" />
        </svg>
      ");
            WriteLiteral(@"</a>
      <a class=""pause icon-control"" title=""Pause"">
        <svg class=""img-pause"" fill=""#000000"" height=""100%"" viewBox=""0 0 24 24"" width=""100%"" xmlns=""http://www.w3.org/2000/svg"">
          <path d=""M6 19h4V5H6v14zm8-14v14h4V5h-4z"" />
          <path d=""M0 0h24v24H0z"" fill=""none"" />
        </svg>
        <svg class=""img-resume icon-control"" fill=""#000000"" height=""100%"" viewBox=""0 0 24 24"" width=""100%"" xmlns=""http://www.w3.org/2000/svg"">
          <path d=""M8 5v14l11-7z"" />
          <path d=""M0 0h24v24H0z"" fill=""none"" />
        </svg>
      </a>
      <a class=""remove icon-control"" title=""Remove"">
        <svg fill=""#000000"" height=""100%"" viewBox=""0 0 24 24"" width=""100%"" xmlns=""http://www.w3.org/2000/svg"">
          <path d=""M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z"" />
          <path d=""M0 0h24v24H0z"" fill=""none"" />
        </svg>
      </a>
    </div>
  </div>
</template>

<template id=""sink_template_script"" style=""display: none;"">
  <div");
            BeginWriteAttribute("id", " id=\"", 13706, "\"", 13711, 0);
            EndWriteAttribute();
            WriteLiteral(" class=\"sink script-sink\">\r\n    <div class=\"moveHandleContainer\">\r\n      <div class=\"moveHandle\"></div>\r\n    </div>\r\n    <div class=\"inputs\">\r\n      <div>\r\n        <input class=\"sink-type\" type=\"hidden\" value=\"SCRIPT\" />\r\n      </div>\r\n      <div>\r\n        <h2>New Script Endpoint</h2>\r\n        <input class=\"sink-name\" type=\"text\"");
            BeginWriteAttribute("value", " value=\"", 14043, "\"", 14051, 0);
            EndWriteAttribute();
            WriteLiteral(" placeholder=\"Endpoint Name\" />\r\n      </div>\r\n      <div class=\"collapsible-inputs\">\r\n        <div>\r\n          <input class=\"sink-script\" type=\"text\"");
            BeginWriteAttribute("value", " value=\"", 14202, "\"", 14210, 0);
            EndWriteAttribute();
            WriteLiteral(" placeholder=\"Commandline Script\" />\r\n        </div>\r\n        <div>\r\n          <textarea rows=\"5\" class=\"sink-comments\" type=\"text\"");
            BeginWriteAttribute("value", " value=\"", 14342, "\"", 14350, 0);
            EndWriteAttribute();
            WriteLiteral(" placeholder=\"Comments\"></textarea>\r\n        </div>\r\n        <div>\r\n          <input class=\"sink-supportedActions\" type=\"text\"");
            BeginWriteAttribute("value", " value=\"", 14477, "\"", 14485, 0);
            EndWriteAttribute();
            WriteLiteral(" placeholder=\"Supported Actions\" />\r\n        </div>\r\n      </div>\r\n    </div>\r\n    <div class=\"controls-container\">\r\n      <div class=\"controls-wrapper\">\r\n        <div class=\"remove-wrapper\">\r\n          <span>Remove this endpoint?</span>\r\n          <a class=\"confirm button\" title=\"Yes\">Yes</a>\r\n          <a class=\"cancel button\" title=\"Cancel\">Cancel</a>\r\n        </div>\r\n      </div>\r\n    </div>\r\n    <div class=\"error\">\r\n    </div>\r\n    <div class=\"controls left\">\r\n      <a class=\"expand icon-control\" title=\"Expand\">\r\n        <svg class=\"img-expand\" xmlns=\"http://www.w3.org/2000/svg\" height=\"100%\" viewBox=\"0 0 24 24\" width=\"100%\" fill=\"#000000\"><path d=\"M0 0h24v24H0z\" fill=\"none\" /><path d=\"M7 10l5 5 5-5z\" /></svg>\r\n        <svg class=\"img-collapse\" xmlns=\"http://www.w3.org/2000/svg\" height=\"100%\" viewBox=\"0 0 24 24\" width=\"100%\" fill=\"#000000\"><path d=\"M0 0h24v24H0z\" fill=\"none\" /><path d=\"M7 14l5-5 5 5z\" /></svg>\r\n      </a>\r\n    </div>\r\n    <div class=\"controls right\">\r\n      <a class=\"clear icon-control\" ");
            WriteLiteral(@"title=""Clear Error"">
        <svg class=""img-clear"" fill=""#000000"" height=""100%"" viewBox=""0 0 24 24"" width=""100%"" xmlns=""http://www.w3.org/2000/svg"">
          <path d=""M0 0h24v24H0z"" fill=""none"" />
          <path d=""M20 18.69L7.84 6.14 5.27 3.49 4 4.76l2.8 2.8v.01c-.52.99-.8 2.16-.8 3.42v5l-2 2v1h13.73l2 2L21 19.72l-1-1.03zM12 22c1.11 0 2-.89 2-2h-4c0 1.11.89 2 2 2zm6-7.32V11c0-3.08-1.64-5.64-4.5-6.32V4c0-.83-.67-1.5-1.5-1.5s-1.5.67-1.5 1.5v.68c-.15.03-.29.08-.42.12-.1.03-.2.07-.3.11h-.01c-.01 0-.01 0-.02.01-.23.09-.46.2-.68.31 0 0-.01 0-.01.01L18 14.68z"" />
        </svg>
      </a>
      <a class=""fileLocation icon-control"" data-filelocation="""" title=""File Location"">
        <svg fill=""#000000"" height=""100%"" viewBox=""0 0 24 24"" width=""100%"" xmlns=""http://www.w3.org/2000/svg"">
          <path d=""M0 0h24v24H0V0z"" fill=""none"" />
          <path d=""M19 19H5V5h7V3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2v-7h-2v7zM14 3v2h3.59l-9.83 9.83 1.41 1.41L19 6.41V10h2V3h-7z"" />
        </svg>
  ");
            WriteLiteral(@"    </a>
      <a class=""pause icon-control"" title=""Pause"">
        <svg class=""img-pause"" fill=""#000000"" height=""100%"" viewBox=""0 0 24 24"" width=""100%"" xmlns=""http://www.w3.org/2000/svg"">
          <path d=""M6 19h4V5H6v14zm8-14v14h4V5h-4z"" />
          <path d=""M0 0h24v24H0z"" fill=""none"" />
        </svg>
        <svg class=""img-resume icon-control"" fill=""#000000"" height=""100%"" viewBox=""0 0 24 24"" width=""100%"" xmlns=""http://www.w3.org/2000/svg"">
          <path d=""M8 5v14l11-7z"" />
          <path d=""M0 0h24v24H0z"" fill=""none"" />
        </svg>
      </a>
      <a class=""remove icon-control"" title=""Remove"">
        <svg fill=""#000000"" height=""100%"" viewBox=""0 0 24 24"" width=""100%"" xmlns=""http://www.w3.org/2000/svg"">
          <path d=""M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z"" />
          <path d=""M0 0h24v24H0z"" fill=""none"" />
        </svg>
      </a>
    </div>
  </div>
</template>

<template id=""sink_template_group"" style=""display: none;"">
  <div");
            BeginWriteAttribute("id", " id=\"", 17557, "\"", 17562, 0);
            EndWriteAttribute();
            WriteLiteral(" class=\"sinkGroup\">\r\n    <div class=\"moveHandleContainer\">\r\n      <div class=\"moveHandle\"></div>\r\n    </div>\r\n    <div class=\"inputs\">\r\n      <div>\r\n        <input class=\"sink-type\" type=\"hidden\" value=\"GROUP\" />\r\n      </div>\r\n      <div>\r\n        <h2>New Group</h2>\r\n        <input class=\"sink-name\" type=\"text\"");
            BeginWriteAttribute("value", " value=\"", 17876, "\"", 17884, 0);
            EndWriteAttribute();
            WriteLiteral(" placeholder=\"Group Name\" />\r\n      </div>\r\n    </div>\r\n    <div class=\"controls-container\">\r\n      <div class=\"controls-wrapper\">\r\n        <div class=\"remove-wrapper\">\r\n          <a class=\"confirm button\" title=\"Remove Group Only\">Remove group only</a>\r\n          <a class=\"confirm-all button\" title=\"Remove Group and Children\">Remove group and endpoints</a>\r\n          <a class=\"cancel button\" title=\"Cancel\">Cancel</a>\r\n        </div>\r\n      </div>\r\n    </div>\r\n    <div class=\"controls left\">\r\n      <a class=\"expand icon-control\" title=\"Expand\">\r\n        <svg class=\"img-expand\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" width=\"24px\" height=\"24px\" fill=\"#000000\"><path d=\"M0 0h24v24H0V0z\" fill=\"none\" /><path d=\"M12 4c4.41 0 8 3.59 8 8s-3.59 8-8 8-8-3.59-8-8 3.59-8 8-8m0-2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 13l-4-4h8z\" /></svg>\r\n        <svg class=\"img-collapse\" id=\"Layer_1\" data-name=\"Layer 1\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" width=\"24px\" height=\"24px");
            WriteLiteral(@"""><path stroke-width=""0px"" d=""m12,4c4.4,0,8,3.6,8,8s-3.6,8-8,8-8-3.6-8-8,3.6-8,8-8m0-2C6.5,2,2,6.5,2,12s4.5,10,10,10,10-4.5,10-10S17.5,2,12,2Zm0,8l4,4h-8l4-4Z"" /></svg>
      </a>
    </div>
    <div class=""controls right"">
      <a class=""clear icon-control"" title=""Clear Error"">
        <svg class=""img-clear"" fill=""#000000"" height=""100%"" viewBox=""0 0 24 24"" width=""100%"" xmlns=""http://www.w3.org/2000/svg"">
          <path d=""M0 0h24v24H0z"" fill=""none"" />
          <path d=""M20 18.69L7.84 6.14 5.27 3.49 4 4.76l2.8 2.8v.01c-.52.99-.8 2.16-.8 3.42v5l-2 2v1h13.73l2 2L21 19.72l-1-1.03zM12 22c1.11 0 2-.89 2-2h-4c0 1.11.89 2 2 2zm6-7.32V11c0-3.08-1.64-5.64-4.5-6.32V4c0-.83-.67-1.5-1.5-1.5s-1.5.67-1.5 1.5v.68c-.15.03-.29.08-.42.12-.1.03-.2.07-.3.11h-.01c-.01 0-.01 0-.02.01-.23.09-.46.2-.68.31 0 0-.01 0-.01.01L18 14.68z"" />
        </svg>
      </a>
      <a class=""pause icon-control"" title=""Pause"">
        <svg class=""img-pause"" fill=""#000000"" height=""100%"" viewBox=""0 0 24 24"" width=""100%"" xmlns=""http://ww");
            WriteLiteral(@"w.w3.org/2000/svg"">
            <path d=""M6 19h4V5H6v14zm8-14v14h4V5h-4z"" />
            <path d=""M0 0h24v24H0z"" fill=""none"" />
        </svg>
        <svg class=""img-resume icon-control"" fill=""#000000"" height=""100%"" viewBox=""0 0 24 24"" width=""100%"" xmlns=""http://www.w3.org/2000/svg"">
            <path d=""M8 5v14l11-7z"" />
            <path d=""M0 0h24v24H0z"" fill=""none"" />
        </svg>
      </a>
      <a class=""remove icon-control"" title=""Remove"">
        <svg fill=""#000000"" height=""100%"" viewBox=""0 0 24 24"" width=""100%"" xmlns=""http://www.w3.org/2000/svg"">
          <path d=""M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z"" />
          <path d=""M0 0h24v24H0z"" fill=""none"" />
        </svg>
      </a>
    </div>
  </div>
</template>

<template id=""sink_template_defaultGroup"" style=""display: none;"">
  <div");
            BeginWriteAttribute("id", " id=\"", 20800, "\"", 20805, 0);
            EndWriteAttribute();
            WriteLiteral(" class=\"sinkGroup\">\r\n    <div class=\"moveHandleContainer\">\r\n      <div class=\"moveHandle\" style=\"display: none;\"></div>\r\n    </div>\r\n    <div class=\"inputs\">\r\n      <div>\r\n        <input class=\"sink-type\" type=\"hidden\" value=\"GROUP\" />\r\n      </div>\r\n      <div>\r\n        <h2>Ungrouped</h2>\r\n        <input class=\"sink-name\" type=\"text\"");
            BeginWriteAttribute("value", " value=\"", 21142, "\"", 21150, 0);
            EndWriteAttribute();
            WriteLiteral(" placeholder=\"Group Name\" />\r\n      </div>\r\n    </div>\r\n    <div class=\"controls-container\">\r\n      <div class=\"controls-wrapper\">\r\n        <div class=\"remove-wrapper\">\r\n          <span>Remove this group?</span>\r\n          <a class=\"confirm button\" title=\"Yes\">Yes</a>\r\n          <a class=\"cancel button\" title=\"Cancel\">Cancel</a>\r\n        </div>\r\n      </div>\r\n    </div>\r\n    <div class=\"controls left\">\r\n      <a class=\"expand icon-control\" title=\"Expand\">\r\n        <svg class=\"img-expand\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" width=\"24px\" height=\"24px\" fill=\"#000000\"><path d=\"M0 0h24v24H0V0z\" fill=\"none\" /><path d=\"M12 4c4.41 0 8 3.59 8 8s-3.59 8-8 8-8-3.59-8-8 3.59-8 8-8m0-2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 13l-4-4h8z\" /></svg>\r\n        <svg class=\"img-collapse\" id=\"Layer_1\" data-name=\"Layer 1\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" width=\"24px\" height=\"24px\"");
            WriteLiteral(@"><path stroke-width=""0px"" d=""m12,4c4.4,0,8,3.6,8,8s-3.6,8-8,8-8-3.6-8-8,3.6-8,8-8m0-2C6.5,2,2,6.5,2,12s4.5,10,10,10,10-4.5,10-10S17.5,2,12,2Zm0,8l4,4h-8l4-4Z"" /></svg>
      </a>
    </div>
    <div class=""controls right"">
      <a class=""clear icon-control"" title=""Clear Error"">
        <svg class=""img-clear"" fill=""#000000"" height=""100%"" viewBox=""0 0 24 24"" width=""100%"" xmlns=""http://www.w3.org/2000/svg"">
          <path d=""M0 0h24v24H0z"" fill=""none"" />
          <path d=""M20 18.69L7.84 6.14 5.27 3.49 4 4.76l2.8 2.8v.01c-.52.99-.8 2.16-.8 3.42v5l-2 2v1h13.73l2 2L21 19.72l-1-1.03zM12 22c1.11 0 2-.89 2-2h-4c0 1.11.89 2 2 2zm6-7.32V11c0-3.08-1.64-5.64-4.5-6.32V4c0-.83-.67-1.5-1.5-1.5s-1.5.67-1.5 1.5v.68c-.15.03-.29.08-.42.12-.1.03-.2.07-.3.11h-.01c-.01 0-.01 0-.02.01-.23.09-.46.2-.68.31 0 0-.01 0-.01.01L18 14.68z"" />
        </svg>
      </a>
      <a class=""pause icon-control"" title=""Pause"">
        <svg class=""img-pause"" fill=""#000000"" height=""100%"" viewBox=""0 0 24 24"" width=""100%"" xmlns=""http://www.w3.org/2000/svg"">
            <path d=""M6 19h4V5H6v14zm8-14v14h4V5h-4z"" />
            ");
            WriteLiteral(@"<path d=""M0 0h24v24H0z"" fill=""none"" />
        </svg>
        <svg class=""img-resume icon-control"" fill=""#000000"" height=""100%"" viewBox=""0 0 24 24"" width=""100%"" xmlns=""http://www.w3.org/2000/svg"">
            <path d=""M8 5v14l11-7z"" />
            <path d=""M0 0h24v24H0z"" fill=""none"" />
        </svg>
      </a>
      <a class=""remove icon-control"" title=""Remove"" style=""display: none;"">
        <svg fill=""#000000"" height=""100%"" viewBox=""0 0 24 24"" width=""100%"" xmlns=""http://www.w3.org/2000/svg"">
          <path d=""M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z"" />
          <path d=""M0 0h24v24H0z"" fill=""none"" />
        </svg>
      </a>
    </div>
  </div>
</template>");
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
