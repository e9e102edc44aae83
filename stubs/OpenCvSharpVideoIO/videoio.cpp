// Stand-in for the VideoCapture part of OpenCvSharpExtern (NuGet OpenCvSharp4.official.runtime.linux-x64):
// that library's FFmpeg is built with --disable-network, so it cannot open rtsp://. The same exported
// functions over Debian's OpenCV videoio, whose FFmpeg backend has network; OpenCvSharp.dll.config maps
// them here (Mono dllmap). Mat arguments are the served library's cv::Mat (same layout in 4.x).
#include <opencv2/videoio.hpp>
using cv::Mat;
using cv::VideoCapture;
#define SAR(ifade) { try { ifade; return 0; } catch (...) { return 1; } }
extern "C" {
int videoio_VideoCapture_new1(VideoCapture** r) SAR(*r = new VideoCapture())
int videoio_VideoCapture_new2(const char* f, int api, VideoCapture** r) SAR(*r = new VideoCapture(f, api))
int videoio_VideoCapture_new3(int d, int api, VideoCapture** r) SAR(*r = new VideoCapture(d, api))
int videoio_VideoCapture_new4(const char* f, int api, const int* p, int n, VideoCapture** r)
  SAR(*r = new VideoCapture(f, api, std::vector<int>(p, p + n)))
int videoio_VideoCapture_new5(int d, int api, const int* p, int n, VideoCapture** r)
  SAR(*r = new VideoCapture(d, api, std::vector<int>(p, p + n)))
int videoio_VideoCapture_delete(VideoCapture* o) SAR(delete o)
int videoio_VideoCapture_open1(VideoCapture* o, const char* f, int api, int* r) SAR(*r = o->open(f, api))
int videoio_VideoCapture_open2(VideoCapture* o, int d, int api, int* r) SAR(*r = o->open(d, api))
int videoio_VideoCapture_isOpened(VideoCapture* o, int* r) SAR(*r = o->isOpened())
int videoio_VideoCapture_release(VideoCapture* o) SAR(o->release())
int videoio_VideoCapture_grab(VideoCapture* o, int* r) SAR(*r = o->grab())
int videoio_VideoCapture_retrieve_OutputArray(VideoCapture* o, cv::_OutputArray* m, int f, int* r) SAR(*r = o->retrieve(*m, f))
int videoio_VideoCapture_retrieve_Mat(VideoCapture* o, Mat* m, int f, int* r) SAR(*r = o->retrieve(*m, f))
int videoio_VideoCapture_operatorRightShift_Mat(VideoCapture* o, Mat* m) SAR(*o >> *m)
int videoio_VideoCapture_read_OutputArray(VideoCapture* o, cv::_OutputArray* m, int* r) SAR(*r = o->read(*m))
int videoio_VideoCapture_read_Mat(VideoCapture* o, Mat* m, int* r) SAR(*r = o->read(*m))
int videoio_VideoCapture_set(VideoCapture* o, int p, double v, int* r) SAR(*r = o->set(p, v))
int videoio_VideoCapture_get(VideoCapture* o, int p, double* r) SAR(*r = o->get(p))
int videoio_VideoCapture_setExceptionMode(VideoCapture* o, int e) SAR(o->setExceptionMode(e))
int videoio_VideoCapture_getExceptionMode(VideoCapture* o, int* r) SAR(*r = o->getExceptionMode())
}
